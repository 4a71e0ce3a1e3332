/*
 * Shows an XmlDocument as a tree: setting xmlDocument binds the tree to the document's child
 * nodes through an XmlDataProvider, and the XAML templates draw each element with its attributes.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace LOCKet
{
    public partial class XmlViewer : UserControl
    {
        private XmlDocument _xmlDocument;

        public XmlViewer()
        {
            InitializeComponent();
        }

        public XmlDocument xmlDocument
        {
            get { return _xmlDocument; }
            set
            {
                _xmlDocument = value;
                BindXmlDocument();
            }
        }

        private void BindXmlDocument()
        {
            if (null == _xmlDocument)
            {
                BindingOperations.ClearBinding(xmlTree, ItemsControl.ItemsSourceProperty);
                return;
            }

            XmlDataProvider provider = new XmlDataProvider();
            provider.Document = _xmlDocument;
            Binding binding = new Binding();
            binding.Source = provider;
            binding.XPath = "child::node()";
            xmlTree.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }
    }
}
