/*
 * Operation outcome that can be made only through the three factories, as the constructor is
 * private; a success without a message has Message null.
 */
namespace RalvaNix.Core
{
    /// <summary>
    /// Результат операции
    /// </summary>
    public class Result : IResult
    {
        Result(bool ok, string message)
        {
            Ok = ok;
            Message = message;
        }

        public bool Ok { get; }

        public string Message { get; }

        /// <summary>
        /// The message is stored as given, even when null.
        /// </summary>
        public static IResult GenerateFail(string message) => new Result(false, message);

        public static IResult GenerateSuccess() => new Result(true, null);

        public static IResult GenerateSuccess(string message) => new Result(true, message);
    }
}
