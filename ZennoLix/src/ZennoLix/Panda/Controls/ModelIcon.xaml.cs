/*
 * A user control that shows a model's name in a label and its picture in an image, with an
 * optional tooltip description. The device type is fixed when the control is constructed and is
 * exposed read-only. The name and icon properties read and write straight through to the named
 * child elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for ModelIcon.xaml
    /// </summary>
    public partial class ModelIcon : UserControl
    {
        #region Properties

        DeviceType m_Type;
        public String ModelName
        {
            get { return labName.Content.ToString(); }
            set { labName.Content = value; }
        }

        public System.Windows.Media.ImageSource IconSource
        {
            get { return imgModel.Source; }
            set { imgModel.Source = value; }
        }

        public String Description
        {
            set
            {
                // Null or empty text clears the tooltip instead of showing an empty one.
                if (value != null && value.Length > 0)
                    ToolTip = value; 
                else
                    ToolTip = null;
            }
        }

        public DeviceType Type
        {
            get { return m_Type; }
        }

        #endregion

        #region Construction

        public ModelIcon(String name, DeviceType type, ImageSource img)
        {
            InitializeComponent();

            m_Type = type;
            this.ModelName = name;
            imgModel.Source = img;
        }

        #endregion
    }
}
