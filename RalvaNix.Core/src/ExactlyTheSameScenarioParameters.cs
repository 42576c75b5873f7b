namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Параметры сценария 'Все то же самое'
    /// </summary>
    public class ExactlyTheSameScenarioParameters : BaseScenarioParameters
    {
        #region ctor

        /// <summary>
        /// Новый экземпляр класса <see cref="ExactlyTheSameScenarioParameters"/>
        /// </summary>
        public ExactlyTheSameScenarioParameters()
            : base()
        {
            // Very short glow and interval, both 300 ms, for a fast-paced scenario; the Available
            // overrides below let users change them.
            this.GlowDurationMs = 300;
            this.AverageIntervalMs = 300;
        }

        #endregion

        #region properties

        /// <summary>
        /// Средний интервал доступен для настройки?
        /// </summary>
        [XmlIgnore]
        public override bool AverageIntervalMsAvailable { get { return true; } }

        /// <summary>
        /// Продолжительность свечения мишени доступна для настройки?
        /// </summary>
        [XmlIgnore]
        public override bool GlowDurationMsAvailable { get { return true; } }

        #endregion
    }
}
