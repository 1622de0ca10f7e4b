using System.Text;
using Aid.Utility;
using Aid.Utility.Common;

namespace Aid.ModularComponent
{
    /// <summary>
    /// A named part of a tree of modules (a field, a track, a machine). Its TSV block starts with the type's full name
    /// on the first line, followed by depth-1 sections: this base writes the "Module" section (Key, times, Name,
    /// Caption) and derived modules append their own sections after it.
    /// </summary>
    public abstract class Module
    {
        private const string SectionName = "Module";

        private bool _IsModified;
        private Module _Parent;
        private readonly List<Module> _Children = new List<Module>();

        protected Module()
        {
            CreatedDateTime = LastModifiedDateTime = DateTimeProxy.Now;
        }

        /// <summary>Identifies the module (a new GUID unless set or restored).</summary>
        public string Key { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public DateTime CreatedDateTime { get; private set; }
        public DateTime LastModifiedDateTime { get; private set; }

        /// <summary>Setting it true stamps LastModifiedDateTime.</summary>
        public virtual bool IsModified
        {
            get => _IsModified;
            set
            {
                _IsModified = value;
                if (value)
                {
                    LastModifiedDateTime = DateTimeProxy.Now;
                }
            }
        }

        /// <summary>The module this one belongs to; setting it moves this module into the new parent's Children.</summary>
        public Module Parent
        {
            get => _Parent;
            set
            {
                _Parent?._Children.Remove(this);
                _Parent = value;
                _Parent?._Children.Add(this);
            }
        }

        public IEnumerable<Module> Children => _Children;

        /// <summary>Restores the module from the TSV block written by <see cref="ToString"/>.</summary>
        protected void RestoreFrom(string str)
        {
            RestoreFrom(TabSeparatedValuesHandler.DecodeTsvStringToRestore(str, 1));
        }

        /// <summary>
        /// Reads the "Module" section of the block (the entry named after this type, else the first one). A text with no
        /// such section is not a module block: FormatException.
        /// </summary>
        protected virtual void RestoreFrom(Dictionary<string, object> srcTable)
        {
            object block = srcTable.TryGetValue(GetType().FullName, out var own) ? own
                : srcTable.Values.FirstOrDefault(v => v is Dictionary<string, object>);
            if (block is not Dictionary<string, object> table ||
                !table.TryGetValue(SectionName, out var section) ||
                section is not Dictionary<string, object> sectionTable ||
                !sectionTable.TryGetValue(SectionName, out var rows) ||
                rows is not List<object> rowList || rowList.Count < 2)
            {
                throw new FormatException("The text holds no module block.");
            }

            var keys = (string[])rowList[0];
            var values = (string[])rowList[1];
            for (int i = 0; i < Math.Min(keys.Length, values.Length); i++)
            {
                string value = values[i];
                switch (keys[i])
                {
                    case "Key": Key = value; break;
                    case "CreatedDateTime": CreatedDateTime = value.ToLocalDateTime(); break;
                    case "LastModifiedDateTime": LastModifiedDateTime = value.ToLocalDateTime(); break;
                    case "Name": Name = value; break;
                    case "Caption": Caption = value; break;
                }
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder(GetType().FullName + "\r\n");
            builder.Append("\t" + SectionName + "\r\n");
            builder.Append("\t\tKey\tCreatedDateTime\tLastModifiedDateTime\tName\tCaption\r\n");
            builder.Append("\t\t" + string.Join("\t", Key, CreatedDateTime.ToUTCString(), LastModifiedDateTime.ToUTCString(), Name, Caption) + "\r\n");
            return builder.ToString();
        }
    }
}
