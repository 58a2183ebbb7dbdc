using System;
using System.Text.RegularExpressions;

namespace valdaRia.Core.Generator.Helpers
{
    public static class valdaRiaHtmlHelper
    {
        /// <summary>
        /// Converts an RGBA color string to a hexadecimal color string.
        /// </summary>
        /// <param name="rgba">The RGBA color string, e.g., "rgba(233,30,99,0.3)".</param>
        /// <returns>The hexadecimal color string, e.g., "#E91E63".</returns>
        public static string RgbaToHex(string rgba)
        {
            var (r, g, b) = ParseRgb(rgba);
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        /// <summary>
        /// Converts an RGB color string to a hexadecimal color string.
        /// </summary>
        /// <param name="rgba">The RGB or RGBA color string, e.g., "rgb(233,30,99)" or "rgb(233, 30, 99)".</param>
        /// <returns>The hexadecimal color string, e.g., "#E91E63".</returns>
        public static string RgbToHex(string rgba)
        {
            var (r, g, b) = ParseRgb(rgba);
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        /// <summary>
        /// Parses an RGB or RGBA color string and extracts the RGB components as integers.
        /// </summary>
        /// <param name="color">The color string in rgb or rgba format.</param>
        /// <returns>A tuple containing the R, G, and B values as integers.</returns>
        /// <exception cref="ArgumentException">Thrown when the provided color string is not in the expected RGB or RGBA format.</exception>
        private static (int r, int g, int b) ParseRgb(string color)
        {
            // Alpha is matched but ignored, and negative or spaced-before-comma values do not
            // match.
            var match = Regex.Match(color, @"rgba?\((\d+),\s*(\d+),\s*(\d+)(?:,\s*(?:\d*(?:\.\d+)?))?\)");
            if (!match.Success)
            {
                throw new ArgumentException("Invalid RGB or RGBA format");
            }

            // Values above 255 are clamped, e.g. "rgb(300,0,0)" gives "#FF0000"; very long digit
            // runs overflow int.Parse and throw.
            int r = Math.Clamp(int.Parse(match.Groups[1].Value), 0, 255);
            int g = Math.Clamp(int.Parse(match.Groups[2].Value), 0, 255);
            int b = Math.Clamp(int.Parse(match.Groups[3].Value), 0, 255);
            return (r, g, b);
        }
    }
}
