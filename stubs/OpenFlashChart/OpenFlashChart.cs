// Stand-in for the Open Flash Chart 2 .NET library (namespace OpenFlashChart), which is not served
// by NuGet: only the members that ChartHelper/ChartHelper.aspx.cs calls. ToPrettyString
// writes the chart as Open Flash Chart 2 JSON (title, elements, x_axis, y_axis, bg_colour, tooltip).
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace OpenFlashChart
{
    /// <summary>整张图：标题、元素、坐标轴、背景、提示</summary>
    public class OpenFlashChart
    {
        public Title Title;
        public int NumDecimals = 2;
        public XAxis X_Axis = new XAxis();
        public YAxis Y_Axis = new YAxis();
        public string Bgcolor;
        public ToolTip Tooltip;
        readonly List<ChartBase> elements = new List<ChartBase>();

        public void AddElement(ChartBase element)
        {
            elements.Add(element);
        }

        /// <summary>Open Flash Chart 2 的 JSON（缩进排版）</summary>
        public string ToPrettyString()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (Title != null) d["title"] = Title.ToJson();
            List<object> els = new List<object>();
            foreach (ChartBase e in elements) els.Add(e.ToJson());
            d["elements"] = els;
            d["x_axis"] = X_Axis.ToJson();
            d["y_axis"] = Y_Axis.ToJson();
            d["num_decimals"] = NumDecimals;
            d["is_fixed_num_decimals_forced"] = 1;
            if (Bgcolor != null) d["bg_colour"] = Bgcolor;
            if (Tooltip != null) d["tooltip"] = Tooltip.ToJson();
            return Json.Pretty(new JavaScriptSerializer().Serialize(d));
        }
    }

    public class Title
    {
        public string Text;
        public string Style;
        public Title(string text) { Text = text; }
        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["text"] = Text ?? "";
            if (Style != null) d["style"] = Style;
            return d;
        }
    }

    public class AxisLabels
    {
        public string Color;
        internal IList<string> Labels;
        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (Color != null) d["colour"] = Color;
            if (Labels != null) d["labels"] = Labels;
            return d;
        }
    }

    public class XAxis
    {
        public AxisLabels Labels = new AxisLabels();
        public string GridColour;
        public string Colour;
        int depth3D;

        public void Set3D(int depth) { depth3D = depth; }
        public void SetLabels(IList<string> labels) { Labels.Labels = labels; }

        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (Colour != null) d["colour"] = Colour;
            if (GridColour != null) d["grid-colour"] = GridColour;
            if (depth3D > 0) d["3d"] = depth3D;
            d["labels"] = Labels.ToJson();
            return d;
        }
    }

    public class YAxis
    {
        public AxisLabels Labels = new AxisLabels();
        public string GridColour;
        public string Colour;
        double min, max = 10;
        int steps = 1;

        public void SetRange(double min, double max, int step)
        {
            this.min = min; this.max = max; this.steps = step;
        }

        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (Colour != null) d["colour"] = Colour;
            if (GridColour != null) d["grid-colour"] = GridColour;
            d["min"] = min;
            d["max"] = max;
            d["steps"] = steps;
            d["labels"] = Labels.ToJson();
            return d;
        }
    }

    public enum ToolTipStyle { CLOSEST = 0, FOLLOW = 1, NORMAL = 2 }

    public class ToolTip
    {
        public string Text;
        public bool Shadow;
        public string Colour;
        public ToolTipStyle MouseStyle = ToolTipStyle.NORMAL;
        public ToolTip(string text) { Text = text; }
        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["text"] = Text ?? "";
            d["shadow"] = Shadow;
            if (Colour != null) d["colour"] = Colour;
            d["mouse"] = (int)MouseStyle;
            return d;
        }
    }

    public class DotStyle
    {
        public bool IsHollow;
        public int Width;
        public int DotSize;
        public string Tip;
        public string Type;
        public string Colour;
        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["type"] = Type ?? (IsHollow ? "hollow-dot" : "dot");
            if (Colour != null) d["colour"] = Colour;
            if (DotSize > 0) d["dot-size"] = DotSize;
            if (Width > 0) d["width"] = Width;
            if (Tip != null) d["tip"] = Tip;
            return d;
        }
    }

    public class Animation
    {
        public string Type;
        public int Cascade;
        public double Delay;
        internal object ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (Type != null) d["type"] = Type;
            d["cascade"] = Cascade;
            d["delay"] = Delay;
            return d;
        }
    }

    /// <summary>图表元素的公共部分</summary>
    public abstract class ChartBase
    {
        public IList Values;
        public DotStyle DotStyleType = new DotStyle();
        public int FontSize;
        public string Tooltip;
        public string Colour;
        public double FillAlpha;
        string key;

        public void Set_Key(string text, int fontSize)
        {
            key = text; FontSize = fontSize;
        }

        protected abstract string TypeName { get; }

        internal virtual Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["type"] = TypeName;
            d["values"] = Values ?? new ArrayList();
            if (Colour != null) d["colour"] = Colour;
            if (key != null) d["text"] = key;
            if (FontSize > 0) d["font-size"] = FontSize;
            if (Tooltip != null) d["tip"] = Tooltip;
            d["alpha"] = FillAlpha;
            return d;
        }
    }

    public class Line : ChartBase
    {
        public int HaloSize;
        public int Width;
        public int DotSize;
        public Animation OnShowAnimation = new Animation();
        protected override string TypeName { get { return "line"; } }
        internal override Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> d = base.ToJson();
            d["width"] = Width;
            d["halo-size"] = HaloSize;
            if (DotSize > 0) d["dot-size"] = DotSize;
            d["dot-style"] = DotStyleType.ToJson();
            d["on-show"] = OnShowAnimation.ToJson();
            return d;
        }
    }

    public class Area : Line
    {
        public string FillColor;
        protected override string TypeName { get { return "area"; } }
        internal override Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> d = base.ToJson();
            if (FillColor != null) d["fill"] = FillColor;
            d["fill-alpha"] = FillAlpha;
            return d;
        }
    }

    public class Bar : ChartBase
    {
        public string BarType = "bar";
        public Animation OnShowAnimation = new Animation();
        protected override string TypeName { get { return BarType; } }
        internal override Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> d = base.ToJson();
            d["on-show"] = OnShowAnimation.ToJson();
            return d;
        }
    }

    public class PieValue
    {
        public double Value;
        public string Label;
        public PieValue(double value, string label) { Value = value; Label = label; }
    }

    public class PieAnimation
    {
        public string Type;
        public int Distance;
        public PieAnimation(string type, int distance) { Type = type; Distance = distance; }
    }

    public class PieAnimationSeries : List<PieAnimation>
    {
    }

    public class Pie : ChartBase
    {
        public new IList<PieValue> Values;
        public string[] Colours;
        public double Alpha;
        public PieAnimationSeries Animate;
        protected override string TypeName { get { return "pie"; } }
        internal override Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> d = base.ToJson();
            List<object> vals = new List<object>();
            if (Values != null)
                foreach (PieValue v in Values)
                {
                    Dictionary<string, object> pv = new Dictionary<string, object>();
                    pv["value"] = v.Value;
                    pv["label"] = v.Label;
                    vals.Add(pv);
                }
            d["values"] = vals;
            if (Colours != null) d["colours"] = Colours;
            d["alpha"] = Alpha;
            if (Animate != null)
            {
                List<object> an = new List<object>();
                foreach (PieAnimation a in Animate)
                {
                    Dictionary<string, object> ad = new Dictionary<string, object>();
                    ad["type"] = a.Type;
                    ad["distance"] = a.Distance;
                    an.Add(ad);
                }
                d["animate"] = an;
            }
            return d;
        }
    }

    /// <summary>把紧凑的 JSON 排成缩进格式（引号内不动）</summary>
    static class Json
    {
        public static string Pretty(string json)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int indent = 0; bool inStr = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inStr)
                {
                    sb.Append(c);
                    if (c == '\\' && i + 1 < json.Length) sb.Append(json[++i]);
                    else if (c == '"') inStr = false;
                    continue;
                }
                switch (c)
                {
                    case '"': inStr = true; sb.Append(c); break;
                    case '{': case '[':
                        if (i + 1 < json.Length && (json[i + 1] == '}' || json[i + 1] == ']')) { sb.Append(c).Append(json[++i]); break; }
                        sb.Append(c).Append('\n').Append(' ', 2 * ++indent); break;
                    case '}': case ']': sb.Append('\n').Append(' ', 2 * --indent).Append(c); break;
                    case ',': sb.Append(c).Append('\n').Append(' ', 2 * indent); break;
                    case ':': sb.Append(": "); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
