namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Параметры сценария 'Аркада'
    /// </summary>
    public class ArcadeScenarioParameters : BaseScenarioParameters
    {
        #region ctor

        /// <summary>
        /// Новый экземпляр класса <see cref="ArcadeScenarioParameters"/>
        /// </summary>
        public ArcadeScenarioParameters()
            : base()
        {
            // Arcade starts with a 2 s glow and a 3 s average interval; both stay user-editable
            // because the Available flags below return true.
            this.GlowDurationMs = 2000;
            this.AverageIntervalMs = 3000;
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
