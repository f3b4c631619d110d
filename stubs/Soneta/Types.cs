// Plain stand-in for the enova365 host (Soneta.Types): only the members the add-on uses.
using System;

namespace Soneta.Types
{
    public readonly struct Date
    {
        private readonly DateTime value;

        public Date(int year, int month, int day) => value = new DateTime(year, month, day);

        public static readonly Date Empty = default;

        internal int Year => value.Year;

        public override string ToString() => this.Equals(Empty) ? "(empty)" : value.ToString("yyyy-MM-dd");
    }

    public readonly record struct Percent(decimal Value);

    public readonly record struct Quantity(double Value, string Symbol);

    public readonly record struct Currency(decimal Value, string Symbol);

    public readonly record struct DoubleCy(double Value, string Symbol)
    {
        public static explicit operator DoubleCy(Currency c) => new DoubleCy((double)c.Value, c.Symbol);
    }

    public readonly record struct MemoText(string Text)
    {
        public static explicit operator MemoText(string text) => new MemoText(text);

        public override string ToString() => Text;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute(string caption) : Attribute
    {
        public string Caption { get; } = caption;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PriorityAttribute(int priority) : Attribute
    {
        public int Priority { get; } = priority;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DefaultWidthAttribute(int width) : Attribute
    {
        public int Width { get; } = width;
    }
}
