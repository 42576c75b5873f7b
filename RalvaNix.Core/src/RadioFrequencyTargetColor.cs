/*
 * Represents target backlight colours at two levels: RadioFrequencyTargetColor keeps the red,
 * green and blue levels as integers and can randomise them, while the BacklightRgbColor struct
 * holds the same channels as brightness enum values and builds team and white colours. FromRGB
 * copies a struct into the class by casting each channel, which is how team colours and switching
 * off reach a target colour.
 */
using System.Linq;

namespace RalvaNix.Core
{
    public class RadioFrequencyTargetColor
    {
        public RadioFrequencyTargetColor(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public int Red { get; private set; }

        public int Green { get; private set; }

        public int Blue { get; private set; }

        /// <summary>
        /// Combines the channels as red*16 + green*4 + blue, so red 2, green 1 and blue 3 give 39.
        /// </summary>
        public int Index => (Red << 4) + (Green << 2) + Blue;

        public int StrobeModeMultiplier { get; private set; }

        public bool IsSwitchedOff => Red == 0 && Green == 0 && Blue == 0;

        public void SetRandom(BackLightBrightnessEnum brightness, bool includeSwitchedOffState = true)
        {
            var colorIndexes = new int[3];

            // Each channel is drawn from RandomProvider between from and brightness+1; leaving out
            // the off state raises the lower bound to 1.
            var from = includeSwitchedOffState ? 0 : 1;
            var to = (int)brightness + 1;

            for (var i = 0; i < colorIndexes.Length; i++)
            {
                colorIndexes[i] = RandomProvider.GetInt(from, to);
            }

            // If every channel came out zero, one random channel is set to the requested
            // brightness, so the colour is lit unless that brightness casts to 0.
            if (colorIndexes.All(i => i == 0))
            {
                var indexToSet = RandomProvider.GetInt(0, colorIndexes.Length);
                colorIndexes[indexToSet] = (int)brightness;
            }

            Red = colorIndexes[0];
            Green = colorIndexes[1];
            Blue = colorIndexes[2];
        }

        public void SetRandom()
        {
            // Picks a random brightness value, then random channels within it, with zeros allowed.
            var brightness = RandomProvider.GetEnum<BackLightBrightnessEnum>();
            SetRandom(brightness);
        }

        public void FromTeam(TeamEnum team, BackLightBrightnessEnum brightness)
        {
            FromRGB(BacklightRgbColor.FromTeam(team, brightness));
        }

        public void SwitchOff()
        {
            // A default BacklightRgbColor has each channel at enum value 0, so all three levels
            // become 0 and IsSwitchedOff is true.
            FromRGB(new BacklightRgbColor());
        }

        public void FromRGB(BacklightRgbColor color)
        {
            Red = (int)color.Red;
            Green = (int)color.Green;
            Blue = (int)color.Blue;
        }
    }

    /// <summary>
    /// As a struct it is copied on assignment, so the Turn and SwitchOff methods change only the
    /// copy they are called on; a copy taken from a property must be assigned back after changing
    /// it.
    /// </summary>
    public struct BacklightRgbColor
    {
        public BacklightRgbColor(BackLightBrightnessEnum red, BackLightBrightnessEnum green, BackLightBrightnessEnum blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public BackLightBrightnessEnum Red { get; set; }

        public BackLightBrightnessEnum Green { get; set; }

        public BackLightBrightnessEnum Blue { get; set; }

        public bool IsOff => Red == BackLightBrightnessEnum.Off && Green == BackLightBrightnessEnum.Off
            && Blue == BackLightBrightnessEnum.Off;

        public static BacklightRgbColor White(BackLightBrightnessEnum brightness)
        {
            var color = new BacklightRgbColor();
            color.TurnWhite(brightness);
            return color;
        }

        /// <summary>
        /// Red, Blue and Green light one channel and Yellow lights red and green together, all at
        /// the given brightness; any other team value gives a switched-off colour.
        /// </summary>
        public static BacklightRgbColor FromTeam(TeamEnum team, BackLightBrightnessEnum brightness)
        {
            var rgb = new BacklightRgbColor();
            switch (team)
            {
                case TeamEnum.Red:
                    rgb.TurnRed(brightness);
                    break;
                case TeamEnum.Blue:
                    rgb.TurnBlue(brightness);
                    break;
                case TeamEnum.Yellow:
                    rgb.TurnYellow(brightness);
                    break;
                case TeamEnum.Green:
                    rgb.TurnGreen(brightness);
                    break;
                default:
                    rgb.SwitchOff();
                    break;
            }
            return rgb;
        }

        public void TurnRed(BackLightBrightnessEnum brightness)
        {
            Red = brightness;
            Green = BackLightBrightnessEnum.Off;
            Blue = BackLightBrightnessEnum.Off;
        }

        public void TurnGreen(BackLightBrightnessEnum brightness)
        {
            Red = BackLightBrightnessEnum.Off;
            Green = brightness;
            Blue = BackLightBrightnessEnum.Off;
        }

        public void TurnBlue(BackLightBrightnessEnum brightness)
        {
            Red = BackLightBrightnessEnum.Off;
            Green = BackLightBrightnessEnum.Off;
            Blue = brightness;
        }

        public void TurnYellow(BackLightBrightnessEnum brightness)
        {
            Red = brightness;
            Green = brightness;
            Blue = BackLightBrightnessEnum.Off;
        }

        public void TurnWhite(BackLightBrightnessEnum brightness)
        {
            Red = brightness;
            Green = brightness;
            Blue = brightness;
        }

        public void SwitchOff()
        {
            Red = BackLightBrightnessEnum.Off;
            Green = BackLightBrightnessEnum.Off;
            Blue = BackLightBrightnessEnum.Off;
        }
    }
}
