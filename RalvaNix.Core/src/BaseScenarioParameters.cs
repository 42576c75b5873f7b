/*
 * Abstract scenario settings kept as XML; the XmlInclude list lets XmlSerializer write and read
 * the concrete subclass through a base-typed property such as
 * ScenarioConfiguration.ScenarioParameters. All five values are public get/set and so are
 * serialized, while the virtual Available flags, false here, let a subclass mark which of them it
 * exposes for editing.
 */
namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Базовые параметры сценария; каждый наследник открывает для настройки свои
    /// </summary>
    [XmlInclude(typeof(ArcadeScenarioParameters))]
    [XmlInclude(typeof(DuelScenarioParameters))]
    [XmlInclude(typeof(EmptyScenarioParameters))]
    [XmlInclude(typeof(ExactlyTheSameScenarioParameters))]
    [XmlInclude(typeof(MovingTargetScenarioParameters))]
    [XmlInclude(typeof(ObstacleCourseScenarioParameters))]
    public abstract class BaseScenarioParameters
    {
        /// <summary>
        /// Protected, so instances exist only as one of the subclasses.
        /// </summary>
        protected BaseScenarioParameters()
        {
        }

        /// <summary>
        /// Параметры сценария без настраиваемых параметров
        /// </summary>
        public static BaseScenarioParameters Default => new EmptyScenarioParameters();

        public int GlowDurationMs { get; set; }

        public int AverageIntervalMs { get; set; }

        public int TargetsNumber { get; set; }

        public NextTargetModeEnum NextTargetMode { get; set; }

        public HitTargetModeEnum HitTargetMode { get; set; }

        /// <summary>
        /// True when any of the five flags is true; for EmptyScenarioParameters, with no override
        /// shown, it stays false. XmlIgnore keeps this derived value out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool HasAvailableParameters => GlowDurationMsAvailable || AverageIntervalMsAvailable || TargetsNumberAvailable
            || NextTargetModeAvailable || HitTargetModeAvailable;

        /// <summary>
        /// A subclass overrides a flag to true to expose that value; the value itself is still
        /// stored either way.
        /// </summary>
        [XmlIgnore]
        public virtual bool GlowDurationMsAvailable => false;

        [XmlIgnore]
        public virtual bool AverageIntervalMsAvailable => false;

        [XmlIgnore]
        public virtual bool TargetsNumberAvailable => false;

        [XmlIgnore]
        public virtual bool NextTargetModeAvailable => false;

        [XmlIgnore]
        public virtual bool HitTargetModeAvailable => false;
    }
}
