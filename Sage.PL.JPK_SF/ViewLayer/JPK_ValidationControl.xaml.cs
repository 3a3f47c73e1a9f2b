using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Sage.PL.JPK_SF.Interfaces.DTO;

namespace Sage.PL.JPK_SF.ViewLayer
{
    public partial class JPK_ValidationControl : UserControl
    {
        private string xmlFilePath;

        /// <summary>
        /// Raised with the file path and the picked result when the user selects a result.
        /// </summary>
        public event EventHandler<Tuple<string, XmlValidationInfo>> ChangeSelection;

        public JPK_ValidationControl()
        {
            InitializeComponent();
        }

        public void Initialize(string xmlFilePath, IEnumerable<XmlValidationInfo> items)
        {
            this.xmlFilePath = xmlFilePath;
            // Listed once, so the items are not rebuilt by a lazy query each time the grid reads them.
            results.ItemsSource = items.ToList();
        }

        private void results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = results.SelectedItem as XmlValidationInfo;
            if (item != null)
                ChangeSelection?.Invoke(this, Tuple.Create(xmlFilePath, item));
        }
    }
}
