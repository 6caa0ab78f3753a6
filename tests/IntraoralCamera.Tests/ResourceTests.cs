/*
 * Scans the program's sources for every string resource they request. It then checks that each
 * offered language file is merged in App.xaml, defines each such key with non-blank text, and
 * contains no brace.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace IntraoralCamera.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// The path climbs five levels from the test output folder to reach src, so it depends on
        /// the build output layout.
        /// </summary>
        private static readonly string src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "src"));

        /// <summary>
        /// A key missing from the chosen language makes TryFindResource answer null, and the
        /// program throws; a lone brace makes string.Format throw.
        /// </summary>
        [Fact]
        public void EveryOfferedLanguageIsMergedAndHasEveryStringTheProgramAsksFor()
        {
            // StringResource files are skipped so that definitions do not count as requests.
            // Folders named obj are skipped as well.
            string[] files = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories))
                .Where(f => !f.Contains("StringResource.") && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)).ToArray();
            string code = string.Join("\n", files.Select(File.ReadAllText));
            string app = File.ReadAllText(Path.Combine(src, "App.xaml"));
            // The pattern catches calls ending in Resource(" followed by a key, and
            // DynamicResource keys in XAML. Keys defined in App.xaml itself are shared by every
            // language and are dropped.
            string[] asked = Regex.Matches(code, @"(?:Resource\(""|DynamicResource )(\w+)").Cast<Match>()
                .Select(m => m.Groups[1].Value).Distinct().Where(k => !app.Contains("x:Key=\"" + k + "\"")).ToArray();
            // This guards against a scan that silently finds nothing.
            Assert.Contains("MsgMultiInstances", asked);

            // The text from "langs = " to the first closing brace is split on quotes, and the odd
            // pieces are the quoted names. For example, { "en", "de" splits into [{ , en, ", ",
            // de, ...], which leaves en and de.
            string[] langs = Regex.Match(File.ReadAllText(Path.Combine(src, "MainWindow.xaml.cs")), @"langs = [^}]*").Value.Split('"').Where((s, i) => i % 2 == 1).ToArray();
            Assert.Equal(15, langs.Length);
            foreach (string lang in langs)
            {
                Assert.Contains("Source=\"Resources/StringResource." + lang + ".xaml\"", app);
                XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                // ToDictionary throws on a duplicated key, which also fails the test.
                var strings = XDocument.Load(Path.Combine(src, "Resources", "StringResource." + lang + ".xaml")).Root.Elements()
                    .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
                Assert.All(asked, key => Assert.True(strings.ContainsKey(key) && strings[key].Trim().Length > 0, lang + " lacks " + key));
                Assert.DoesNotContain(strings.Values, s => s.Contains("{") || s.Contains("}"));
            }
        }
    }
}
