// Stand-in for the host framework's module (ArchitectureLayer.Architecture): the set of bricks loaded from one
// module configuration; owner of its bricks, holder of their data folder, and saver/loader of their data.
using System.Collections.Generic;
using System.Xml;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// A module of the stand-in kernel. Its saved data is
    /// <c>&lt;ModuleData moduleId="..."&gt;&lt;BrickData brickId="..."&gt;(what the brick's Saving wrote)&lt;/BrickData&gt;...&lt;/ModuleData&gt;</c>.
    /// </summary>
    public class Module : ArchitectureElement, IModule
    {
        private readonly List<Brick> bricks = new List<Brick>();

        internal Module(IKernel kernel, string moduleId, string dataFolder, bool isDynamic)
        {
            Attach(kernel, null, moduleId);
            DataFolder = dataFolder;
            IsDynamic = isDynamic;
        }

        /// <summary>Folder the module's bricks resolve their data paths against (the folder of the module configuration).</summary>
        internal string DataFolder { get; private set; }

        /// <summary>Whether the module was created by UpdateDynamicModules (rather than loaded by the host).</summary>
        internal bool IsDynamic { get; private set; }

        internal XmlElement Context { get; set; }

        internal List<Brick> Bricks
        {
            get { return bricks; }
        }

        /// <summary>Appends a ModuleData element filled by the Saving of each brick.</summary>
        public void Save(XmlElement parent)
        {
            XmlDocument document = parent.OwnerDocument;
            XmlElement moduleData = document.CreateElement("ModuleData");
            moduleData.SetAttribute("moduleId", Id);
            parent.AppendChild(moduleData);
            foreach (Brick brick in bricks)
            {
                XmlElement brickData = document.CreateElement("BrickData");
                brickData.SetAttribute("brickId", brick.Id);
                moduleData.AppendChild(brickData);
                brick.KernelSaving(brickData);
            }
        }

        /// <summary>
        /// Calls LoadingData (then OnPostLoadData) on each brick that has a BrickData element in the ModuleData
        /// given (or the first ModuleData under the element given).
        /// </summary>
        public void LoadData(XmlElement moduleData)
        {
            XmlElement data = moduleData;
            if (data != null && data.Name != "ModuleData")
            {
                data = data.GetElementsByTagName("ModuleData")[0] as XmlElement;
            }
            if (data == null)
            {
                return;
            }
            foreach (XmlNode node in data.ChildNodes)
            {
                XmlElement brickData = node as XmlElement;
                if (brickData == null || brickData.Name != "BrickData")
                {
                    continue;
                }
                Brick brick = bricks.Find(b => b.Id == brickData.GetAttribute("brickId"));
                if (brick != null)
                {
                    brick.KernelLoadData(brickData);
                }
            }
        }
    }
}
