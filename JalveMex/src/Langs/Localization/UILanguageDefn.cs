/*
 * Each load replaces the whole string table, and lookups read from it until the next load.
 */
using System.Collections.Generic;
using System.Xml;

namespace JalveMex.Langs.Localization
{
    /// <summary>
    /// 界面文字：语言文件中每个元素的名称为键，其文字为值
    /// </summary>
    public class UILanguageDefn
    {
        private Dictionary<string, string> textValues = new Dictionary<string, string>();

        public void LoadLanguageData(XmlElement root)
        {
            textValues.Clear();
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node is XmlElement)
                {
                    // A repeated element name keeps the text of the last one; comments and text
                    // nodes are skipped.
                    textValues[node.Name] = node.InnerText;
                }
            }
        }

        public string GetTextValue(string key)
        {
            // An unknown key throws KeyNotFoundException instead of returning null.
            return textValues[key];
        }
    }
}
