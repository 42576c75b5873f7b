namespace RalvaNix.Core
{
    /// <summary>
    /// Параметры сценария 'Пустой'
    /// </summary>
    public class EmptyScenarioParameters : BaseScenarioParameters
    {
        #region ctor

        /// <summary>
        /// Новый экземпляр класса <see cref="EmptyScenarioParameters"/>
        /// </summary>
        public EmptyScenarioParameters()
            : base()
        {
            // Same defaults as Arcade, but no Available flags are overridden, so the base decides
            // what is editable.
            this.GlowDurationMs = 2000;
            this.AverageIntervalMs = 3000;
        }

        #endregion
    }
}
