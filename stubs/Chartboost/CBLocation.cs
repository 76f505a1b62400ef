// Stand-in for ChartboostSDK.CBLocation and CBImpressionError: named ad locations (one object per name) and load errors.
using System.Collections.Generic;

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        static readonly Dictionary<string, CBLocation> byName = new Dictionary<string, CBLocation>();
        public static readonly CBLocation Default = locationFromName("Default");
        public static readonly CBLocation Quit = locationFromName("Quit");

        readonly string name;

        CBLocation(string name) { this.name = name; }

        public static CBLocation locationFromName(string name)
        {
            if (!byName.TryGetValue(name, out var location)) byName[name] = location = new CBLocation(name);
            return location;
        }

        public override string ToString() => name;
    }

    /// <summary>
    /// The SDK's CBImpressionError has many more values; this stub defines only these two.
    /// </summary>
    public enum CBImpressionError { InternetUnavailable, NoAdFound }
}
