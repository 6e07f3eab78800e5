// Stand-in for Mono.Android's Android.Graphics: a Canvas that records its draw calls as text, one
// a line, so a frame can be read back; Paint, Color and Rect as the drawing code uses them.
using System;
using System.Text;

namespace Android.Graphics
{
    public enum Format
    {
        Unknown
    }

    public readonly struct Color
    {
        private readonly string name;

        private Color(string name)
        {
            this.name = name;
        }

        public static Color Black { get; } = new Color("Black");
        public static Color Gray { get; } = new Color("Gray");
        public static Color Green { get; } = new Color("Green");
        public static Color Red { get; } = new Color("Red");
        public static Color White { get; } = new Color("White");
        public static Color WhiteSmoke { get; } = new Color("WhiteSmoke");
        public static Color Yellow { get; } = new Color("Yellow");

        public override string ToString() => name;
    }

    public class Rect
    {
        public int Top, Bottom;

        public float ExactCenterY() => (Top + Bottom) * 0.5f;
    }

    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Align TextAlign { get; set; }
        public float TextSize { get; set; }

        /// <summary>
        /// The style is ignored and never recorded, so filled and stroked shapes read alike;
        /// Android's Paint keeps it.
        /// </summary>
        public void SetStyle(Style style)
        {
        }

        // Glyphs 0.7 of the text size tall, standing on the baseline.
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            // The text and range are ignored, unlike Android, which measures the actual glyphs.
            bounds.Top = -(int)(TextSize * 0.7f);
            bounds.Bottom = 0;
        }
    }

    public class Canvas
    {
        internal readonly StringBuilder Calls = new StringBuilder();

        private void Add(FormattableString call) => Calls.AppendLine(FormattableString.Invariant(call));

        public void DrawColor(Color color) => Add($"color {color}");

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) =>
            Add($"line {startX} {startY} {stopX} {stopY} {paint.Color}");

        public void DrawPoint(float x, float y, Paint paint) => Add($"point {x} {y} {paint.Color}");

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) =>
            Add($"rect {left} {top} {right} {bottom} {paint.Color}");

        public void DrawText(string text, float x, float y, Paint paint) => Add($"text {text} {x} {y} {paint.Color}");

        public int Save()
        {
            Add($"save");
            // Always 1 here, whereas Android's value grows with each nested save.
            return 1;
        }

        public void Translate(float dx, float dy) => Add($"translate {dx} {dy}");

        public void Restore() => Add($"restore");
    }
}
