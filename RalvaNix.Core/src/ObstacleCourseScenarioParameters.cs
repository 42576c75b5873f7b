namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Параметры сценария 'Полоса препятствий'
    /// </summary>
    public class ObstacleCourseScenarioParameters : BaseScenarioParameters
    {
        #region ctor

        /// <summary>
        /// Новый экземпляр класса <see cref="ObstacleCourseScenarioParameters"/>
        /// </summary>
        public ObstacleCourseScenarioParameters()
            : base()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Режим следующей мишени доступен для настройки?
        /// </summary>
        [XmlIgnore]
        public override bool NextTargetModeAvailable { get { return true; } }

        /// <summary>
        /// Режим поразившей мишени доступен для настройки?
        /// </summary>
        [XmlIgnore]
        public override bool HitTargetModeAvailable { get { return true; } }

        #endregion
    }
}
