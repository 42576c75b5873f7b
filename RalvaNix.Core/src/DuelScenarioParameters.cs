namespace RalvaNix.Core
{
    using System.Xml.Serialization;

    /// <summary>
    /// Параметры сценария Дуэль
    /// </summary>
    public class DuelScenarioParameters : BaseScenarioParameters
    {
        /// <summary>
        /// Новый экземпляр класса <see cref="DuelScenarioParameters"/>
        /// </summary>
        public DuelScenarioParameters()
            : base()
        {
            // Меняем количество мишеней по умолчанию
            this.TargetsNumber = 20;
        }

        /// <summary>
        /// Число мишеней доступно для настройки
        /// </summary>
        [XmlIgnore]
        public override bool TargetsNumberAvailable { get { return true; } }
    }
}
