/*
 * Converts colors between RGB and the HSV and HSL models, and holds a fixed palette of named color
 * sets looked up by numeric ID. RGB2HSV, HSV2RGB and HSL2RGB use hue in degrees, but RGB2HSL
 * returns hue as 0..1, so an HSL round trip needs the caller to multiply by 360. HSL2RGB computes
 * each channel through HueToRGB. GetColor hands out the shared palette objects themselves, so
 * edits to a returned ColorData show up in every later lookup.
 */
namespace ColorHelper
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    public class ColorHelp
    {
        /// <summary>
        /// Searches by ColorID, not by position, and the two differ: Green2 (ID 12) sits at
        /// position 6, shifting the later IDs. An unmatched ID falls back to position 7, the entry
        /// named Cyan with ColorID 6. With duplicate IDs the first match wins.
        /// </summary>
        public static ColorHelp.ColorData GetColor(int color_id)
        {
            int index = 7;
            for (int i = 0; i < ColorDataList.Count; i++)
            {
                if (ColorDataList[i].ColorID == color_id)
                {
                    index = i;
                    break;
                }
            }

            return ColorDataList[index];
        }

        /// <summary>
        /// Gives h in degrees in [0, 360) and s, v in [0, 1]; v is the largest channel and s the
        /// spread divided by it. Greys, with a spread under 0.00001, return h = 0 and s = 0.
        /// </summary>
        public static void RGB2HSV(Color color1, out double h, out double s, out double v)
        {
            double r = color1.R / 255.0;
            double g = color1.G / 255.0;
            double b = color1.B / 255.0;
            double min = (r < g) ? r : g;
            min = (min < b) ? min : b;

            double max = r > g ? r : g;
            max = max > b ? max : b;

            double delta = max - min;
            v = max;

            if (delta < 0.00001)
            {
                s = 0;
                h = 0; // undef
                return;
            }

            if (max > 0.0)
            {
                // NOTE: if Max is == 0, this divide would cause a crash
                s = delta / max;
            }

            else
            {
                // if max is 0, then r = g = b = 0              
                // s = 0, h is undefined
                s = 0.0;
                h = 0.0;
                return;
            }

            // The largest channel picks the 60-degree sector, with red checked first so ties go to
            // red. Example: (255, 128, 0) gives r = 1, g ≈ 0.502, b = 0, delta = 1, so h ≈ 0.502 ×
            // 60 ≈ 30.1.
            if (r >= max)
            {
                h = (g - b) / delta;
            }       // between yellow & magenta
            else if (g >= max)
            {
                h = 2.0 + (b - r) / delta;
            }  // between cyan & yellow

            else
            {
                h = 4.0 + (r - g) / delta;
            }  // between magenta & cyan
               

            h = h * 60.0;


            // Only the red branch goes negative, when b > g: (255, 0, 128) gives −0.502 × 60 ≈
            // −30.1, wrapped to ≈ 329.9.
            if (h < 0.0)
            {
                h = h + 360.0;
            }
        }

        /// <summary>
        /// Expects h in degrees and s, v in 0..1. i is the 60-degree sector and f the position
        /// inside it; p, q and t are the channel levels the switch assigns per sector. Example h =
        /// 90, s = 1, v = 1: i = 1, f = 0.5, p = 0, q = 0.5, giving (127, 255, 0).
        /// </summary>
        public static Color HSV2RGB(double h, double s, double v)
        {
            int i = (int)Math.Floor(h / 60.0) % 6;
            double f = (h / 60.0) - Math.Floor(h / 60.0);

            double p = v * (1.0 - s);
            double q = v * (1.0 - (f * s));
            double t = v * (1.0 - ((1.0 - f) * s));

            Color color;
            switch (i)
            {
                case 0: color = GetRgb(v, t, p); break;
                case 1: color = GetRgb(q, v, p); break;
                case 2: color = GetRgb(p, v, t); break;
                case 3: color = GetRgb(p, q, v); break;
                case 4: color = GetRgb(t, p, v); break;
                case 5: color = GetRgb(v, p, q); break;
                // Reached for negative h, since C# % keeps the dividend's sign: h = −30 gives i =
                // −1 and opaque black.
                default: color = Color.FromArgb(255, 0, 0, 0); break;
            }

            return color;
        }

        /// <summary>
        /// Truncates rather than rounds, so 0.5 becomes 127; alpha is always opaque.
        /// </summary>
        public static Color GetRgb(double r, double g, double b)
        {
            return Color.FromArgb(255, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Takes h in degrees and s, l in 0..1. v2 and v1 are the upper and lower channel levels,
        /// and each channel samples HueToRGB with hue shifted by +1/3, 0 and −1/3. Example h = 0, s
        /// = 1, l = 0.5: v2 = 1, v1 = 0; red samples 1/3 on the plateau, giving 255, and green
        /// samples 0, giving 0.
        /// </summary>
        public static Color HSL2RGB(double h, double s, double l)
        {
            byte r = 0;
            byte g = 0;
            byte b = 0;
            if (s == 0)
            {
                byte light = (byte)(l * 255);
                r = light;
                g = light;
                b = light;
            }
            else
            {
                double v1, v2;
                double hue = h / 360;

                v2 = l < 0.5 ? l * (1 + s) : l + s - l * s;
                v1 = 2 * l - v2;

                r = (byte)(255 * HueToRGB(v1, v2, hue + ((float)1 / 3)));
                g = (byte)(255 * HueToRGB(v1, v2, hue));
                b = (byte)(255 * HueToRGB(v1, v2, hue - ((float)1 / 3)));
            }
            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Shapes one channel as a trapezoid: rising from v1 to v2 over the first sixth, holding v2
        /// to one half, falling to v1 by two thirds, then v1. A single ±1 wrap covers the −1/3..4/3
        /// range HSL2RGB passes for h in [0, 360).
        /// </summary>
        private static double HueToRGB(double v1, double v2, double vH)
        {
            if (vH < 0)
            {
                vH += 1;
            }

            if (vH > 1)
            {
                vH -= 1;
            }

            if ((6 * vH) < 1)
            {
                return (v1 + (v2 - v1) * 6 * vH);
            }

            if ((2 * vH) < 1)
            {
                return v2;
            }

            if ((3 * vH) < 2)
            {
                return (v1 + (v2 - v1) * ((2.0f / 3) - vH) * 6);
            }

            return v1;
        }

        /// <summary>
        /// Returns s and l in 0..1 and h as a fraction of the circle, not degrees; pure red gives h
        /// = 1, not 0. Black and greys return with h and s left at 0.
        /// </summary>
        public static void RGB2HSL(Color rgb, out double h, out double s, out double l)
        {
            double r = rgb.R / 255f;
            double g = rgb.G / 255f;
            double b = rgb.B / 255f;

            h = 0;
            s = 0;
            l = 0;

            double max = Math.Max(r, g);
            max = Math.Max(max, b);

            double min = Math.Min(r, g);
            min = Math.Min(min, b);

            l = (min + max) / 2;

            if (l <= 0)
            {
                return;
            }

            double delta = max - min;

            s = delta;

            if (s > 0)
            {
                s = s / (l <= 0.5 ? (max + min) : (2 - max - min));
            }
            else
            {
                return;
            }

            double ds = (max - r) / delta;
            double dg = (max - g) / delta;
            double db = (max - b) / delta;

            // Each branch covers one sixth of the circle on a 0..6 scale. Example (255, 128, 0):
            // red is max and blue min, so h = 1 − dg = 1 − 0.498 = 0.502, then / 6 ≈ 0.084, about
            // 30 degrees.
            if (r == max)
            {
                h = g == min ? 5 + db : 1 - dg;
            }
            else if (g == max)
            {
                h = b == min ? 1 + ds : 3 - db;
            }
            else
            {
                h = r == min ? 3 + dg : 5 - ds;
            }

            h = h / 6;
        }

        /// <summary>
        /// Thirteen shared, mutable entries. Arguments run Normal1, Normal2, Selected1, Selected2,
        /// Activated1, Activated2, text color, name, ID; only Black sets BorderEnabled.
        /// </summary>
        public static List<ColorData> ColorDataList { get; } = new List<ColorData>()
                        {
                            new ColorData(Color.FromArgb(0xff, 0x0c, 0x0c, 0x0c), Color.FromArgb(0xff, 0x06, 0x06, 0x06), Color.FromArgb(0xff, 0x19, 0x19, 0x19), Color.FromArgb(0xff, 0x0f, 0x0f, 0x0f), Color.FromArgb(0xff, 0x59, 0x59, 0x59), Color.FromArgb(0xff, 0x35, 0x35, 0x35), Brushes.White.Color, "Black", true, 0),
                            new ColorData(Color.FromArgb(0xff, 0x65, 0x38, 0x0A), Color.FromArgb(0xff, 0x33, 0x1C, 0x05), Color.FromArgb(0xff, 0x72, 0x3F, 0x0B), Color.FromArgb(0xff, 0x3F, 0x23, 0x06), Color.FromArgb(0xff, 0xB2, 0x62, 0x11), Color.FromArgb(0xff, 0x7F, 0x46, 0x0C), Brushes.White.Color, "Brown", 1),
                            new ColorData(Color.FromArgb(0xff, 0xB2, 0x11, 0x11), Color.FromArgb(0xff, 0x7F, 0x0C, 0x0C), Color.FromArgb(0xff, 0xBF, 0x13, 0x13), Color.FromArgb(0xff, 0x8C, 0x0E, 0x0E), Color.FromArgb(0xff, 0xFF, 0x19, 0x19), Color.FromArgb(0xff, 0xCC, 0x14, 0x14),  Brushes.White.Color, "Red", 2),
                            new ColorData(Color.FromArgb(0xff, 0xCB, 0x5B, 0x00), Color.FromArgb(0xff, 0x99, 0x44, 0x00), Color.FromArgb(0xff, 0xD8, 0x61, 0x00), Color.FromArgb(0xff, 0xA5, 0x4A, 0x00), Color.FromArgb(0xff, 0xFF, 0x7E, 0x00), Color.FromArgb(0xff, 0xE5, 0x67, 0x00),  Brushes.White.Color, "Orange", 3),
                            new ColorData(Color.FromArgb(0xff, 0xE5, 0xD6, 0x00), Color.FromArgb(0xff, 0xB2, 0xA6, 0x00), Color.FromArgb(0xff, 0xF2, 0xE2, 0x00), Color.FromArgb(0xff, 0xBF, 0xB2, 0x00), Color.FromArgb(0xff, 0xFF, 0xEE, 0x00), Color.FromArgb(0xff, 0xFF, 0xEE, 0x00),  Brushes.Black.Color, "Yellow", 4),
                            new ColorData(Color.FromArgb(0xff, 0x8A, 0xD8, 0x15), Color.FromArgb(0xff, 0x75, 0xB7, 0x12), Color.FromArgb(0xff, 0x92, 0xE5, 0x16), Color.FromArgb(0xff, 0x7D, 0xC4, 0x13), Color.FromArgb(0xff, 0xA3, 0xFF, 0x19), Color.FromArgb(0xff, 0xA3, 0xFF, 0x19),  Brushes.Black.Color, "Lime", 5),
                            new ColorData(Color.FromArgb(0xff, 0x23, 0x7F, 0x0C), Color.FromArgb(0xff, 0x1A, 0x5E, 0x09), Color.FromArgb(0xff, 0x27, 0x8C, 0x0E), Color.FromArgb(0xff, 0x1D, 0x6B, 0x0A), Color.FromArgb(0xff, 0x39, 0xCC, 0x14), Color.FromArgb(0xff, 0x2F, 0xAA, 0x11),  Brushes.White.Color, "Green2", 12),
                            new ColorData(Color.FromArgb(0xff, 0x00, 0xE5, 0xE5), Color.FromArgb(0xff, 0x00, 0xB2, 0xB2), Color.FromArgb(0xff, 0x00, 0xE8, 0xE8), Color.FromArgb(0xff, 0x00, 0xB5, 0xB5), Color.FromArgb(0xff, 0x00, 0xFF, 0xFF), Color.FromArgb(0xff, 0x00, 0xE1, 0xE1),  Brushes.Black.Color, "Cyan", 6),
                            new ColorData(Color.FromArgb(0xff, 0x00, 0x6C, 0xCB), Color.FromArgb(0xff, 0x00, 0x51, 0x99), Color.FromArgb(0xff, 0x00, 0x73, 0xD8), Color.FromArgb(0xff, 0x00, 0x58, 0xA5), Color.FromArgb(0xff, 0x00, 0x87, 0xFF), Color.FromArgb(0xff, 0x00, 0x73, 0xEB),  Brushes.White.Color, "Blue1", 7),
                            new ColorData(Color.FromArgb(0xff, 0x11, 0x21, 0xB2), Color.FromArgb(0xff, 0x0C, 0x18, 0x7F), Color.FromArgb(0xff, 0x13, 0x24, 0xBF), Color.FromArgb(0xff, 0x0E, 0x1A, 0x8C), Color.FromArgb(0xff, 0x19, 0x30, 0xFF), Color.FromArgb(0xff, 0x14, 0x26, 0xCC),  Brushes.White.Color, "Blue2", 8),
                            new ColorData(Color.FromArgb(0xff, 0x62, 0x11, 0xB2), Color.FromArgb(0xff, 0x46, 0x0C, 0x7F), Color.FromArgb(0xff, 0x69, 0x13, 0xBF), Color.FromArgb(0xff, 0x4D, 0x0E, 0x8C), Color.FromArgb(0xff, 0x8C, 0x19, 0xFF), Color.FromArgb(0xff, 0x70, 0x14, 0xCC),  Brushes.White.Color, "Purple", 9),
                            new ColorData(Color.FromArgb(0xff, 0xB2, 0x11, 0xB2), Color.FromArgb(0xff, 0x7F, 0x0C, 0x7F), Color.FromArgb(0xff, 0xBF, 0x13, 0xBF), Color.FromArgb(0xff, 0x8C, 0x0E, 0x8C), Color.FromArgb(0xff, 0xFF, 0x19, 0xFF), Color.FromArgb(0xff, 0xCC, 0x14, 0xCC),  Brushes.White.Color, "Magenta", 10),
                            new ColorData(Color.FromArgb(0xff, 0xB2, 0xB2, 0xB2), Color.FromArgb(0xff, 0x7F, 0x7F, 0x7F), Color.FromArgb(0xff, 0xBF, 0xBF, 0xBF), Color.FromArgb(0xff, 0x8C, 0x8C, 0x8C), Color.FromArgb(0xff, 0xFF, 0xFF, 0xFF), Color.FromArgb(0xff, 0xCC, 0xCC, 0xCC),  Brushes.Black.Color, "Gray", 11),
                        };

        /// <summary>
        /// TextColor defaults to white, BorderColor to gray and BorderEnabled to false; the
        /// constructor without a name leaves Name null.
        /// </summary>
        public class ColorData
        {
            public string Name { get; set; }
            public Color TextColor { get; set; } = Brushes.White.Color;
            public Color Normal1 { get; set; }
            public Color Selected1 { get; set; }
            public Color Activated1 { get; set; }
            public Color Normal2 { get; set; }
            public Color Selected2 { get; set; }
            public Color Activated2 { get; set; }
            public Color BorderColor { get; set; } = Brushes.Gray.Color;
            public bool BorderEnabled { get; set; }
            public int ColorID { get; set; }

            public ColorData()
            {
            }

            public ColorData(Color ColorN1, Color ColorN2, Color ColorS1, Color ColorS2, Color ColorA1, Color ColorA2, Color ColorText, string ColorName, int colorid)
            {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
                TextColor = ColorText;
                Name = ColorName;
                ColorID = colorid;
            }

            public ColorData(Color ColorN1, Color ColorN2, Color ColorS1, Color ColorS2, Color ColorA1, Color ColorA2, Color ColorText, string ColorName, bool BorderEnabled, int colorid)
            {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
                TextColor = ColorText;
                Name = ColorName;
                ColorID = colorid;
                this.BorderEnabled = BorderEnabled;
            }

            public ColorData(Color ColorN1, Color ColorN2, Color ColorS1, Color ColorS2, Color ColorA1, Color ColorA2, int colorid)
            {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
                ColorID = colorid;
            }
        }
    }
}
