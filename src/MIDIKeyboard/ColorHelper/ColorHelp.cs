/*
 * Defines a color theme record and a static list of twelve preset themes. Each theme has a name, a
 * pair of colors for each of three states (normal, selected, activated), a text color, a border
 * color and a border flag. The list is built once when the type is first used, and callers read it
 * through ColorHelp.ColorList. The property has only a getter, but the List itself can still be
 * changed by anyone holding it.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MIDIKeyboard.ColorHelper {
    public class ColorHelp {
        /// <summary>
        /// A mutable record with public setters, so preset entries can be changed after
        /// construction.
        /// </summary>
        public class ColorData {
            public string Name {
                get;
                set;
            }
            public Color Normal1 {
                get;
                set;
            }
            public Color Selected1 {
                get;
                set;
            }
            public Color Activated1 {
                get;
                set;
            }
            public Color Normal2 {
                get;
                set;
            }
            public Color Selected2 {
                get;
                set;
            }
            public Color Activated2 {
                get;
                set;
            }
            /// <summary>
            /// Defaults to white, so constructors that don't set TextColor keep white text.
            /// </summary>
            public Color TextColor {
                get;
                set;
            } = Brushes.White.Color;
            /// <summary>
            /// No constructor sets this property, so every preset keeps the gray default unless a
            /// caller assigns it later.
            /// </summary>
            public Color BorderColor {
                get;
                set;
            } = Brushes.Gray.Color;
            /// <summary>
            /// Defaults to false, and only the constructor that takes a bool sets it.
            /// </summary>
            public bool BorderEnabled {
                get;
                set;
            }

            /// <summary>
            /// Leaves Name null and all six state colors at the default Color value; only TextColor
            /// and BorderColor get their initializer defaults.
            /// </summary>
            public ColorData() {
            }

            /// <summary>
            /// The arguments are grouped by state, not by variant: N1, N2, then S1, S2, then A1,
            /// A2. They are assigned back to the matching 1/2 properties, so swapping adjacent
            /// arguments swaps the variants.
            /// </summary>
            public ColorData(Color ColorN1, Color ColorN2,
                Color ColorS1, Color ColorS2,
                Color ColorA1, Color ColorA2, Color ColorText, string ColorName) {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
                TextColor = ColorText;
                Name = ColorName;
            }

            /// <summary>
            /// The parameter BorderEnabled hides the property of the same name, which is why the
            /// property is written as this.BorderEnabled.
            /// </summary>
            public ColorData(Color ColorN1, Color ColorN2,
                Color ColorS1, Color ColorS2,
                Color ColorA1, Color ColorA2, Color ColorText, string ColorName, bool BorderEnabled) {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
                TextColor = ColorText;
                Name = ColorName;
                this.BorderEnabled = BorderEnabled;
            }

            /// <summary>
            /// Name stays null and TextColor stays white, so anything that displays Name must
            /// handle null for themes built this way.
            /// </summary>
            public ColorData(Color ColorN1, Color ColorN2,
                Color ColorS1, Color ColorS2,
                Color ColorA1, Color ColorA2) {
                Normal1 = ColorN1;
                Selected1 = ColorS1;
                Activated1 = ColorA1;
                Normal2 = ColorN2;
                Selected2 = ColorS2;
                Activated2 = ColorA2;
            }
        }

        /// <summary>
        /// In each preset the second color of a pair is darker than the first, and activated is the
        /// brightest state. For Red, normal is 178,17,17 and 127,12,12, and activated is 255,25,25
        /// and 204,20,20. Yellow, Cyan and Gray use black text. Black is the only preset with
        /// BorderEnabled set to true. In Yellow, both activated colors are the same, 255,238,0.
        /// </summary>
        public static List<ColorData> ColorList { get; } = new List<ColorData> {

            new ColorData(Color.FromArgb(255, 12, 12, 12), Color.FromArgb(255, 6, 6, 6), Color.FromArgb(255, 25,25,25), Color.FromArgb(255, 15, 15, 15), Color.FromArgb(255, 89, 89, 89), Color.FromArgb(255, 53, 53, 53),Brushes.White.Color , "Black", true),

            new ColorData(Color.FromArgb(255, 101,56,10), Color.FromArgb(255, 51,28,5),
                Color.FromArgb(255, 114,63,11), Color.FromArgb(255, 63, 35, 6),
                Color.FromArgb(255, 178,98,17), Color.FromArgb(255, 127,70,12),Brushes.White.Color, "Brown"),

            new ColorData(Color.FromArgb(255, 178,17,17), Color.FromArgb(255, 127,12, 12),
                Color.FromArgb(255, 191,19,19), Color.FromArgb(255, 140, 14, 14),
                Color.FromArgb(255, 255, 25, 25), Color.FromArgb(255, 204, 20, 20),Brushes.White.Color, "Red"),

            new ColorData(Color.FromArgb(255, 203, 91, 0), Color.FromArgb(255,153, 68, 0),
                Color.FromArgb(255, 216, 97, 0), Color.FromArgb(255, 165, 74, 0),
                Color.FromArgb(255, 255, 126, 0), Color.FromArgb(255, 229, 103, 0),Brushes.White.Color, "Orange"),

            new ColorData(Color.FromArgb(255, 229, 214, 0), Color.FromArgb(255,178, 166, 0),
                Color.FromArgb(255, 242, 226, 0), Color.FromArgb(255, 191, 178, 0),
                Color.FromArgb(255, 255, 238, 0), Color.FromArgb(255, 255, 238, 0),Brushes.Black.Color, "Yellow"),

            new ColorData(Color.FromArgb(255,82,178,17), Color.FromArgb(255,58,127,12),
                Color.FromArgb(255,87,191,19), Color.FromArgb(255,64,140,14),
                Color.FromArgb(255,117,255,25), Color.FromArgb(255,93,204,20),Brushes.White.Color, "Green"),

            new ColorData(Color.FromArgb(255, 0, 229, 229), Color.FromArgb(255,0, 178, 178),
                Color.FromArgb(255, 0, 232, 232), Color.FromArgb(255, 0, 181, 181),
                Color.FromArgb(255, 0, 255, 255), Color.FromArgb(255, 0, 225, 225),Brushes.Black.Color, "Cyan"),

            new ColorData(Color.FromArgb(255, 0, 108, 203), Color.FromArgb(255,0, 81, 153),
                Color.FromArgb(255, 0, 115, 216), Color.FromArgb(255, 0, 88, 165),
                Color.FromArgb(255, 0, 135, 255), Color.FromArgb(255, 0, 115, 235),Brushes.White.Color, "Blue1"),

            new ColorData(Color.FromArgb(255, 17, 33, 178), Color.FromArgb(255, 12,24,127),
                Color.FromArgb(255, 19, 36, 191), Color.FromArgb(255, 14, 26, 140),
                Color.FromArgb(255, 25, 48, 255), Color.FromArgb(255, 20, 38, 204),Brushes.White.Color, "Blue2"),

            new ColorData(Color.FromArgb(255, 98, 17, 178), Color.FromArgb(255,70, 12, 127),
                Color.FromArgb(255,105, 19, 191), Color.FromArgb(255,77, 14, 140),
                Color.FromArgb(255,140, 25, 255), Color.FromArgb(255,112, 20, 204),Brushes.White.Color, "Purple"),

            new ColorData(Color.FromArgb(255, 178, 17, 178), Color.FromArgb(255, 127, 12, 127),
                Color.FromArgb(255, 191, 19, 191), Color.FromArgb(255, 140, 14, 140),
                Color.FromArgb(255, 255, 25, 255), Color.FromArgb(255, 204, 20, 204),Brushes.White.Color, "Magenta"),

            new ColorData(Color.FromArgb(255, 178, 178, 178), Color.FromArgb(255, 127,127, 127),
                Color.FromArgb(255, 191, 191, 191), Color.FromArgb(255, 140, 140, 140),
                Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 204, 204, 204),Brushes.Black.Color, "Gray"),
        };
    }
}
