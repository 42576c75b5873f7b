namespace RalvaNix.Core
{
    /// <summary>
    /// Игрок
    /// </summary>
    public interface IPlayer
    {
        /// <summary>
        /// Команда игрока
        /// </summary>
        TeamEnum Team { get; }

        /// <summary>
        /// Идентификатор игрока
        /// </summary>
        int PlayerId { get; }

        /// <summary>
        /// Имя игрока
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Игрок участвует в игре
        /// </summary>
        bool UseInGame { get; }
    }

    /// <summary>
    /// Команды
    /// </summary>
    public enum TeamEnum
    {
        /// <summary>
        /// Красная
        /// </summary>
        Red = 0,

        /// <summary>
        /// Синяя
        /// </summary>
        Blue = 1,

        /// <summary>
        /// Желтая
        /// </summary>
        Yellow = 2,

        /// <summary>
        /// Зеленая
        /// </summary>
        Green = 3,
    }
}
