/*
 * Holds a geographic shape for a module in a modular component tree and restores it from nested
 * setting dictionaries. RestoreFrom finds the GeoInfo table and hands it to RestoreGeoInfo. That
 * method rebuilds Shape first, then applies the reference point and direction to it, then aligns
 * the reference point's UTM zone with the shape's first point. The modified flag is shared with
 * Shape, and Boundary and ParentGeoInfoModule search up the Parent chain for the nearest enclosing
 * module of this type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Aid.GeoInfo;

namespace Aid.GeoInfo
{
    public sealed class GeoInfoModule : Aid.ModularComponent.Module
    {
        /// <summary>
        /// Reports modified when either the module itself or its Shape is; the setter pushes the
        /// same value down, so clearing the flag also clears the shape's flag.
        /// </summary>
        public override bool IsModified {
            get { return base.IsModified || Shape != null && Shape.IsModified; }
            set {
                base.IsModified = value;
                if (Shape != null) { Shape.IsModified = value; }
            }
        }

        public Shape Shape { get; set; }
        /// <summary>
        /// Returns this module's Shape when it is a Polygon; otherwise climbs the GeoInfoModule
        /// ancestors and returns the first ancestor Shape that is a Polygon, or null when none is.
        /// A non-polygon Shape on an ancestor does not stop the search.
        /// </summary>
        public Polygon Boundary { get {
                Polygon boundary = Shape as Polygon;
                if (boundary != null) { return boundary; }
                {
                    var module = this;
                    while (module != null) {
                        var parent = module.ParentGeoInfoModule;
                        if (parent != null) {
                            boundary = parent.Shape as Polygon;
                            if (boundary != null) {
                                break;
                            }
                        }
                        module = parent;
                    }
                }
                return boundary;
            } }
        /// <summary>
        /// Walks up Parent links, skipping modules that are not GeoInfoModule, and returns the
        /// nearest one that is, or null at the root.
        /// </summary>
        public GeoInfoModule ParentGeoInfoModule
        {
            get
            {
                Aid.ModularComponent.Module module = this;
                GeoInfoModule geoInfoModule = null;
                while (module != null)
                {
                    var parent = module.Parent as GeoInfoModule;

                    if (parent != null)
                    {
                        geoInfoModule = parent;
                        break;
                    }
                    module = module.Parent;
                }
                return geoInfoModule;
            }
        }

        /// <summary>
        /// Both constructors mark the new module modified, so a freshly built or restored module
        /// counts as changed until the flag is cleared.
        /// </summary>
        internal GeoInfoModule()
        {
            IsModified = true;
        }
        public GeoInfoModule(Shape shape)
        {
            Shape = shape;
            IsModified = true;
        }

        protected override void RestoreFrom(Dictionary<string, object> srcTable)
        {
            base.RestoreFrom(srcTable);

            Dictionary<string, object> table = null;

            // Uses the first dictionary-valued entry of srcTable as the settings table and ignores
            // the rest, so which one is picked follows the dictionary's enumeration order.
            foreach (var value in srcTable.Values)
            {
                table = value as Dictionary<string, object>;

                if (table != null)
                    break;
            }

            const string settingName = "GeoInfo";

            // When no dictionary value exists or it lacks the GeoInfo key, only the base restore
            // takes effect.
            if (table != null && table.ContainsKey(settingName))
            {
                var geoInfoDictionary = table[settingName] as Dictionary<string, object>;

                RestoreGeoInfo(geoInfoDictionary);
            }
        }

        /// <summary>
        /// Sections are read in a fixed order: the shape-creating sections first, then RefPoint and
        /// General, which write into the Shape created earlier and are skipped while Shape is null.
        /// </summary>
        private void RestoreGeoInfo(Dictionary<string, object> table)
        {
            String settingName;

            settingName = "Shape";
            if (table.ContainsKey(settingName))
            {
                var dic = table[settingName] as Dictionary<string, object>;

                if (dic.Count > 0)
                {
                    // Each key is offered to Shape.CreateFrom as a shape type; every non-null
                    // result replaces Shape and is restored from the whole section dictionary, so
                    // the last recognised key wins.
                    foreach (var entry in dic)
                    {
                        var shape = Shape.CreateFrom(entry.Key);

                        if (shape != null)
                        {
                            Shape = shape;
                            Shape.Restore(dic);
                        }
                    }
                }
            }

            // Attribute and Boundary follow the same pattern, and a recognised key here replaces
            // any shape restored from an earlier section.
            settingName = "Attribute";
            if (table.ContainsKey(settingName))
            {
                var dic = table[settingName] as Dictionary<string, object>;

                if (dic.Count > 0)
                {
                    foreach (var entry in dic)
                    {
                        var shape = Shape.CreateFrom(entry.Key);

                        if (shape != null)
                        {
                            Shape = shape;
                            Shape.Restore(dic);
                        }
                    }
                }
            }

            settingName = "Boundary";
            if (table.ContainsKey(settingName))
            {
                var dic = table[settingName] as Dictionary<string, object>;

                if (dic.Count > 0)
                {
                    foreach (var entry in dic)
                    {
                        var shape = Shape.CreateFrom(entry.Key);

                        if (shape != null)
                        {
                            Shape = shape;
                            Shape.Restore(dic);
                        }
                    }
                }
            }


            settingName = "RefPoint";
            if (table.ContainsKey(settingName))
            {
                var dic = table[settingName] as Dictionary<string, object>;

                List<object> ll = null;
                // The section holds a list under its own name whose first two elements are
                // parallel key and value string arrays; with fewer than two elements the reference
                // point is left as restored.
                if (dic.ContainsKey(settingName))
                {
                    ll = dic[settingName] as List<object>;
                }

                if (ll != null && ll.Count >= 2)
                {
                    var keys = (string[])ll[0];
                    var values = (string[])ll[1];

                    // Restore uses Shape proeprty!
                    if (Shape != null)
                    {
                        Shape.RefPoint.Restore(keys, values);
                    }
                }
            }


            settingName = "General";

            if (table.ContainsKey(settingName))
            {
                var dic = table[settingName] as Dictionary<string, object>;

                List<object> ll = null;
                if (dic.ContainsKey(settingName))
                {
                    ll = dic[settingName] as List<object>;
                }

                if (ll != null && ll.Count >= 2)
                {
                    var keys = (string[])ll[0];
                    var values = (string[])ll[1];

                    // Pairs keys with values by index up to the shorter array: keys {Direction, X}
                    // with values {12.5} visit only Direction and set RefDirection to 12.5.
                    // Unknown keys and unparsable numbers are skipped, and the invariant culture
                    // makes a dot the decimal separator.
                    for (int i = 0; i < Math.Min(keys.Length, values.Length); i++)
                    {
                        var key = keys[i];
                        var value = values[i];

                        double d;

                        switch (key)
                        {
                            case "Direction":
                                if (Shape != null && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                                    out d))
                                {
                                    Shape.RefDirection = d;
                                }
                                break;

                        }
                    }
                }
            }

            // When the reference point lies in a different UTM zone from the shape's first point,
            // it is replaced by that point's UTM position so both share one zone; an empty shape
            // keeps its reference point.
            if (Shape != null && Shape.Count > 0)
            {
                var refPointUtmPoint = Shape.RefPoint.UtmPoint;
                var firstPointUtmPoint = Shape[0].UtmPoint;

                if (refPointUtmPoint.Zone != firstPointUtmPoint.Zone)
                {
                    Shape.RefPoint.UtmPoint = firstPointUtmPoint;
                }
            }
        }
        public override string ToString()
        {
            // Appends a tab-indented GeoInfo section after the base text, with the Shape nested
            // one level deeper.
            var builder = new StringBuilder(base.ToString());
            builder.Append("\tGeoInfo\r\n");
            if (Shape != null) { builder.Append("\t\tShape\r\n"); builder.Append(Shape.ToString("\t\t\t")); }
            return builder.ToString();
        }
        /// <summary>
        /// Builds the module through the internal constructor, so it starts marked modified, then
        /// restores it from str.
        /// </summary>
        public static GeoInfoModule CreateFrom(string str) {
            var info = new GeoInfoModule();
            info.RestoreFrom(str);
            return info;
        }
    }
}
