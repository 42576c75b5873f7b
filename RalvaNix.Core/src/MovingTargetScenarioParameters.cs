namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Параметры сценария 'Передвижная мишень'
    /// </summary>
    public class MovingTargetScenarioParameters : BaseScenarioParameters
    {
        #region ctor

        /// <summary>
        /// Новый экземпляр класса <see cref="MovingTargetScenarioParameters"/>
        /// </summary>
        public MovingTargetScenarioParameters()
            : base()
        {
            // Only the glow duration is overridden here; the average interval keeps the base
            // default and is not offered for editing.
            this.GlowDurationMs = 500;
        }

        #endregion

        #region properties

        /// <summary>
        /// Продолжительность свечения мишени доступна для настройки?
        /// </summary>
        [XmlIgnore]
        public override bool GlowDurationMsAvailable { get { return true; } }

        #endregion
    }
}
