/*
 * Holds the user-visible text table indexed by StringId. The static constructor builds two tables
 * by reflection over StringId's constant fields: Default from each field's Text attribute and
 * Symbols from the field names. Load reads a UTF-8 file with one string per line, where zero-based
 * line n is the text for id n. Load falls back to Default when the name is null or the file is
 * missing. The indexer also falls back to Default for missing or empty entries.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace PelriTix.PositionSense
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class TextAttribute : Attribute
    {
        private string _text;
        public string Text { get { return _text; } }
        public TextAttribute(string text) { _text = text; }
    }

    public class Strings
    {
        public static Strings Load(string filename)
        {
            if (filename != null && System.IO.File.Exists(filename))
            {
                return new Strings(System.IO.File.ReadAllLines(filename, Encoding.UTF8));
            }
            return Strings.Default;
        }

        public static Strings Default;
        public static Strings Symbols;

        static Strings()
        {
            var all = typeof(StringId).GetFields();
            // Array size follows the largest constant, so values 0, 1 and 5 give arrays of length
            // 6 with null gaps. Non-literal fields count as 0.
            var max = all.Max(n => (n.IsLiteral ? (int)n.GetRawConstantValue() : 0));

            string[] strings = new string[max + 1];
            string[] symbols = new string[max + 1];

            foreach (var k in all)
            {
                if (k.IsLiteral)
                {
                    var vs = k.GetCustomAttributes(typeof(TextAttribute), false);
                    int i = (int)k.GetRawConstantValue();
                    if (vs.Length > 0)
                    {
                        strings[i] = ((TextAttribute)vs[0]).Text;
                    }
                    symbols[i] = k.Name;
                }
            }

            Strings.Default = new Strings(strings);
            Strings.Symbols = new Strings(symbols);
        }

        private Strings(string[] strings)
        {
            _strings = strings;
        }

        private string[] _strings;

        public string this[StringId index]
        {
            get
            {
                string s = null;
                // A file with fewer lines than there are ids gives null here, which then falls
                // back to Default.
                if ((int)index >= 0 && (int)index < _strings.Length)
                {
                    s = _strings[(int)index];
                }
                if (string.IsNullOrEmpty(s))
                {
                    // Default does not fall back to itself, which would recurse without end. An id
                    // with no text there yields an empty string.
                    if (!object.ReferenceEquals(this, Strings.Default))
                    {
                        s = Strings.Default[index];
                    }
                }
                return s ?? string.Empty;
            }
        }

        public void Save(string filename)
        {
            // Writes one line per id in the format that Load reads back.
            System.IO.File.WriteAllLines(filename, _strings, Encoding.UTF8);
        }
    }
}
