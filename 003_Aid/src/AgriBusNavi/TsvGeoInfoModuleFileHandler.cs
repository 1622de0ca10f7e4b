/*
 * Reads and writes GeoInfoModule objects as text blocks separated by empty lines, using UTF-8 for
 * streams and files. Export writes each module's ToString text followed by CRLF, recursing into
 * children when asked. Import splits the input at empty lines and rebuilds each block with
 * GeoInfoModule.CreateFrom.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.ModularComponent;

namespace Aid.AgriBusNavi
{
    /// <summary>
    ///  GeoInfoModuleのファイル読み込み書き込み制御
    /// </summary>
    public class TsvGeoInfoModuleFileHandler
    {
        // TSV形式にするときに使う区切り文字
        const char TABCHAR = '\t';
        const char CRCHAR = '\r';
        const char LFCHAR = '\n';
        const string TAB = "\t";

        const string DELIMITER = "\r\n";

        /// <summary>
        /// Depth-first: a module's text comes before its children's, and children that are not
        /// GeoInfoModule are skipped.
        /// </summary>
        private static string GetTextData(GeoInfoModule mod, bool recursive)
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder(mod.ToString());
            data.Append(DELIMITER);
            if (recursive)
            {
                foreach (var m in mod.Children)
                {
                    if (m is GeoInfoModule)
                    {
                        data.Append(GetTextData((GeoInfoModule)m, recursive));
                    }
                }
            }
            return data.ToString();
        }

        public List<GeoInfoModule> Import(System.IO.StreamReader reader)
        {
            System.Text.StringBuilder data = new System.Text.StringBuilder();
            List<GeoInfoModule> result = new List<GeoInfoModule>();

            while (!reader.EndOfStream)
            {
                // Trailing tabs are trimmed, so a line made only of tabs counts as empty and ends
                // a block.
                var line = reader.ReadLine().TrimEnd(TABCHAR);
                var items = line.Split(TABCHAR);

                // At the start of a block an empty line is appended as a bare line break instead
                // of ending the block. The final block is parsed only if an empty line follows it,
                // which Export's WriteLine supplies.
                if (data.Length > 0 && items.Length >= 1 && string.IsNullOrEmpty(line))
                {
                    var mod = GeoInfoModule.CreateFrom(data.ToString());
                    if (mod != null)
                    {
                        // Blocks that CreateFrom turns into null are dropped; accepted modules get
                        // Shape.Update before being returned.
                        mod.Shape.Update();
                        result.Add(mod);
                    }
                    data = new StringBuilder();
                }
                else
                {
                    data.Append(line + DELIMITER);
                }
            }

            return result;
        }

        public List<GeoInfoModule> Import(System.IO.Stream stream)
        {
            List<GeoInfoModule> result = null;
            using (StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
            {
                result = Import(reader);
            }
            return result;
        }

        public void Export(TextWriter writer, GeoInfoModule mod, bool recursive)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteLine(GetTextData(mod, recursive));
        }

        public void Export(string fileName, GeoInfoModule mod, bool recursive)
        {
            // Passing false for append overwrites any existing file.
            using (StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                Export(writer, mod, recursive);
            }
        }
    }
}
