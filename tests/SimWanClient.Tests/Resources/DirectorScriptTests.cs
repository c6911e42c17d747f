/*
 * Each Director script is read with DTD processing on, and the Scene names under its Part elements
 * are collected in document order. That list must equal the expected list. Each switch attribute
 * must parse as an AdjacentSwitchType. Every named scene must match a class found by SceneClasses.
 * SceneClasses reads the client assembly's metadata through PEReader rather than loading the types
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml;
using System.Xml.Linq;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The Director scripts SimShell starts: read as Director.ReadScript reads them, every scene a BaseScene class.
    public class DirectorScriptTests
    {
        private const string ScenesNs = "SimWanClient.mileFen.Dalrelio.Scenes";

        // Scene classes read from the client's metadata: Mono cannot load WPF types.
        private static HashSet<string> SceneClasses()
        {
            var names = new HashSet<string>();
            // Disposing the PEReader also closes the file stream it was given.
            using (var pe = new PEReader(File.OpenRead(typeof(ConfigManager).Assembly.Location)))
            {
                MetadataReader md = pe.GetMetadataReader();
                foreach (TypeDefinitionHandle h in md.TypeDefinitions)
                {
                    TypeDefinition t = md.GetTypeDefinition(h);
                    if (md.GetString(t.Namespace) != ScenesNs || t.BaseType.Kind != HandleKind.TypeReference)
                        continue;
                    TypeReference b = md.GetTypeReference((TypeReferenceHandle)t.BaseType);
                    if (md.GetString(b.Namespace) + "." + md.GetString(b.Name) == "SimFramework.BaseScene")
                        names.Add(md.GetString(t.Name));
                }
            }
            return names;
        }

        [Theory]
        [InlineData("ExamScript.xml", "SceneAudition,ScenePartA,ScenePartB,ScenePartC,SceneReport")]
        [InlineData("PracticeScript.xml", "SceneAudition,ScenePartA,ScenePartB,ScenePartC,SceneReport")]
        [InlineData("SpeakRead.xml", "ScenePartA,SceneReport")]
        [InlineData("SpeakResponse.xml", "ScenePartB,SceneReport")]
        [InlineData("SpeakTopic.xml", "ScenePartC,SceneReport")]
        public void ScriptListsExistingScenesEndingWithTheReport(string file, string expected)
        {
            XElement root;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", file);
            // DtdProcessing.Parse lets a script carry a DOCTYPE. With XmlResolver null no external
            // resource is fetched, and IgnoreWhitespace drops whitespace-only nodes.
            using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true }))
            {
                root = XElement.Load(reader);
            }
            var scenes = new List<string>();
            foreach (XElement part in root.Elements("Part"))
            {
                Assert.NotNull(part.Attribute("name"));
                // Descendants also finds Scene elements nested below a Part's direct children.
                foreach (XElement scene in part.Descendants("Scene"))
                {
                    // Enum.Parse ignores case here and throws on an unknown switch value, which
                    // fails the test; the parsed value is not used.
                    Enum.Parse(typeof(AdjacentSwitchType), scene.Attribute("switch").Value, true);
                    scenes.Add(scene.Attribute("name").Value);
                }
            }

            // Order matters: scenes are joined in document order, so each script has to end with
            // SceneReport.
            Assert.Equal(expected, string.Join(",", scenes));
            // Assert.Subset takes the larger set first: every scene name must be a class found in
            // metadata.
            Assert.Subset(SceneClasses(), new HashSet<string>(scenes));
        }
    }
}
