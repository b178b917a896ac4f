/*
 * WPF user control code-behind that builds its XAML-defined content and holds a map, a crossing
 * layer and a unit string, none of which it reads itself.
 */
using System.Windows;
using System.Windows.Controls;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for ucCrossingLayer.xaml
    /// </summary>
    public partial class ucCrossingLayer : UserControl
    {
        #region variables
        public Map pMap { get; set; }
        public CrossingLayer CrossingLayer { get; set; }
        #endregion

        #region properties
        public string Unit { get; set; }
        #endregion

        #region constructor
        public ucCrossingLayer()
        {
            // Loads the XAML markup and connects its named elements, which stay null until this
            // call has run.
            InitializeComponent();
        }
        #endregion
    }
}
