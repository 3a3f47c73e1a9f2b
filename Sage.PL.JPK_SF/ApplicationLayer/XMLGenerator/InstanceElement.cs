using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Sage.PL.JPK_SF.ApplicationLayer.XMLGenerator
{
    public class InstanceGroup
    {
        private readonly List<InstanceGroup> children = new List<InstanceGroup>();

        public int NoOfChildren => children.Count;
        /// <summary>
        /// Set only for elements with simple content.
        /// </summary>
        public ValueGenerator ValueGenerator { get; protected set; }
        public bool IsFixed { get; protected set; }

        public InstanceGroup GetChild(int index) => children[index];

        protected void AddChild(InstanceGroup child) => children.Add(child);
    }

    public class ValueGenerator
    {
        public XmlSchemaDatatype Datatype { get; }

        public ValueGenerator(XmlSchemaDatatype datatype)
        {
            Datatype = datatype;
        }
    }

    /// <summary>
    /// One element of the instance tree built from the compiled schema; compositors are flattened,
    /// so the children are the elements in schema order.
    /// </summary>
    public class InstanceElement : InstanceGroup
    {
        public XmlSchemaElement SchemaElement { get; }
        public XmlQualifiedName QualifiedName => SchemaElement.QualifiedName;
        public string Documentation { get; }
        /// <summary>
        /// Steps with the "tns" prefix and no indexes, e.g. "/tns:JPK/tns:Naglowek".
        /// </summary>
        public string XPath { get; }

        public InstanceElement(XmlSchemaElement element, string parentXPath)
        {
            SchemaElement = element;
            XPath = parentXPath + "/tns:" + element.QualifiedName.Name;
            Documentation = element.Annotation?.Items.OfType<XmlSchemaDocumentation>()
                .SelectMany(x => x.Markup).Select(x => x.InnerText.Trim()).FirstOrDefault();
            IsFixed = element.FixedValue != null;
            if (element.ElementSchemaType.Datatype != null)
                ValueGenerator = new ValueGenerator(element.ElementSchemaType.Datatype);
            AddChildren((element.ElementSchemaType as XmlSchemaComplexType)?.ContentTypeParticle);
        }

        /// <summary>
        /// The tree of the schema set's first global element.
        /// </summary>
        public static InstanceElement Create(XmlSchemaSet schemaSet)
        {
            return new InstanceElement(schemaSet.GlobalElements.Values.Cast<XmlSchemaElement>().First(), string.Empty);
        }

        /// <summary>
        /// This element or the one below it whose XPath is given, or null.
        /// </summary>
        public InstanceElement Find(string xpath)
        {
            if (XPath == xpath)
                return this;
            for (int i = 0; i < NoOfChildren; i++)
            {
                InstanceElement found = ((InstanceElement)GetChild(i)).Find(xpath);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void AddChildren(XmlSchemaParticle particle)
        {
            if (particle is XmlSchemaElement element)
                AddChild(new InstanceElement(element, XPath));
            else if (particle is XmlSchemaGroupBase group)
                foreach (XmlSchemaParticle item in group.Items)
                    AddChildren(item);
        }
    }
}
