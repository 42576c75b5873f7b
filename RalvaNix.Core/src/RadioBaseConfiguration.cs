/*
 * Saved settings for radio bases and their targets, read back by ShootingRangeEngine, which
 * reopens each base on ComPortNumber and recreates every target from its channel and target
 * number.
 */
using System.Collections.Generic;

namespace RalvaNix.Core
{
    /// <summary>
    /// Сохраненная конфигурация радиобазы
    /// </summary>
    public class RadioBaseConfiguration
    {
        /// <summary>
        /// Leaves every number at zero and Targets null until the properties are set.
        /// </summary>
        public RadioBaseConfiguration()
        {
        }

        public RadioBaseConfiguration(int comPortNumber, int channelNumber, List<RadioTargetConfiguration> targets)
        {
            ComPortNumber = comPortNumber;
            ChannelNumber = channelNumber;
            Targets = targets;
        }

        public int ComPortNumber { get; set; }

        public int ChannelNumber { get; set; }

        /// <summary>
        /// May be null; the engine loads such a base with no targets rather than failing.
        /// </summary>
        public List<RadioTargetConfiguration> Targets { get; set; }
    }

    /// <summary>
    /// Сохраненная конфигурация мишени
    /// </summary>
    public class RadioTargetConfiguration
    {
        public RadioTargetConfiguration()
        {
        }

        public RadioTargetConfiguration(int channelNumber, int targetNumber)
        {
            ChannelNumber = channelNumber;
            TargetNumber = targetNumber;
        }

        public int ChannelNumber { get; set; }

        public int TargetNumber { get; set; }
    }
}
