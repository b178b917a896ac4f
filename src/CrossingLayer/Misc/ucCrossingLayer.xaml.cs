using System.Windows;
using System.Windows.Controls;
using ArcGIS.Desktop.Mapping;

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
            InitializeComponent();
        }
        #endregion
    }
}
