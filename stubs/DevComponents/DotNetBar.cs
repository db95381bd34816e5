// Stands in for the DevComponents DotNetBar controls, a commercial control suite not served by any
// registry. Each type sits on the Windows Forms class that does its work; style and colour
// members only hold their values.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eDotNetBarStyle { Office2007 }
    public enum eColorSchemePart
    {
        PanelBackground, PanelBackground2, PanelBorder, PanelText, MenuBackground, ItemText,
        BarBackground, ItemPressedBackground, ItemPressedBackground2
    }
    public enum eBorderType { SingleLine }
    [System.Flags]
    public enum eBorderSide { Left = 1, Right = 2, Bottom = 4 }
    public enum eTabStripStyle { Office2007Dock }
    public enum eTabLayoutType { FitContainer }
    public enum eButtonColor { OrangeWithBackground }

    /// <summary>
    /// This form is a plain Windows Forms Form with nothing added, whereas DotNetBar's
    /// Office2007Form draws its own Office 2007 styled caption and border.
    /// </summary>
    public class Office2007Form : Form
    {
    }

    public class ColorEx
    {
        public Color Color { get; set; }
        public eColorSchemePart ColorSchemePart { get; set; }
    }

    public class ItemStyle
    {
        private readonly ColorEx m_BackColor1 = new ColorEx();
        private readonly ColorEx m_BackColor2 = new ColorEx();
        private readonly ColorEx m_BorderColor = new ColorEx();
        private readonly ColorEx m_ForeColor = new ColorEx();
        public StringAlignment Alignment { get; set; }
        public ColorEx BackColor1 { get { return m_BackColor1; } }
        public ColorEx BackColor2 { get { return m_BackColor2; } }
        public ColorEx BorderColor { get { return m_BorderColor; } }
        public ColorEx ForeColor { get { return m_ForeColor; } }
        public eBorderType Border { get; set; }
        public eBorderSide BorderSide { get; set; }
        public int GradientAngle { get; set; }
    }

    /// <summary>
    /// Style of tree nodes and borders. Nodes holding it follow later changes of TextColor.
    /// </summary>
    public class ElementStyle : Component
    {
        private Color m_TextColor = Color.Empty;
        internal event System.EventHandler TextColorChanged;
        public string Name { get; set; }
        public string Class { get; set; }
        public Color TextColor
        {
            get { return m_TextColor; }
            set
            {
                m_TextColor = value;
                if (TextColorChanged != null) TextColorChanged(this, System.EventArgs.Empty);
            }
        }
    }

    public class PanelEx : Panel
    {
        private readonly ItemStyle m_Style = new ItemStyle();
        public Color CanvasColor { get; set; }
        public eDotNetBarStyle ColorSchemeStyle { get; set; }
        public ItemStyle Style { get { return m_Style; } }
    }

    /// <summary>
    /// Being a plain Splitter, this one can only be dragged, whereas DotNetBar's ExpandableSplitter
    /// also collapses and re-expands its neighbouring control when its grip is clicked.
    /// </summary>
    public class ExpandableSplitter : Splitter
    {
        public Color BackColor2 { get; set; }
        public Color ExpandFillColor { get; set; }
        public Color ExpandLineColor { get; set; }
        public Color GripDarkColor { get; set; }
        public Color GripLightColor { get; set; }
        public Color HotBackColor { get; set; }
        public Color HotBackColor2 { get; set; }
        public Color HotExpandFillColor { get; set; }
        public Color HotExpandLineColor { get; set; }
        public Color HotGripDarkColor { get; set; }
        public Color HotGripLightColor { get; set; }
        public eColorSchemePart BackColorSchemePart { get; set; }
        public eColorSchemePart BackColor2SchemePart { get; set; }
        public eColorSchemePart ExpandFillColorSchemePart { get; set; }
        public eColorSchemePart ExpandLineColorSchemePart { get; set; }
        public eColorSchemePart GripDarkColorSchemePart { get; set; }
        public eColorSchemePart GripLightColorSchemePart { get; set; }
        public eColorSchemePart HotBackColorSchemePart { get; set; }
        public eColorSchemePart HotBackColor2SchemePart { get; set; }
        public eColorSchemePart HotExpandFillColorSchemePart { get; set; }
        public eColorSchemePart HotExpandLineColorSchemePart { get; set; }
        public eColorSchemePart HotGripDarkColorSchemePart { get; set; }
        public eColorSchemePart HotGripLightColorSchemePart { get; set; }
    }

    /// <summary>
    /// The menu bar: a MenuStrip whose Items take the ButtonItems.
    /// </summary>
    public class RibbonBar : MenuStrip
    {
        public bool AutoOverflowEnabled { get; set; }
        public int ItemSpacing { get; set; }
        public eDotNetBarStyle Style { get; set; }
        /// <summary>
        /// TitleVisible is only stored and no title is drawn here, while DotNetBar's RibbonBar
        /// shows its Text as a title strip when it is true.
        /// </summary>
        public bool TitleVisible { get; set; }
    }

    public class BaseItem : ToolStripMenuItem
    {
    }

    /// <summary>
    /// A menu entry; its SubItems are the entries of its drop-down.
    /// </summary>
    public class ButtonItem : BaseItem
    {
        public int ImagePaddingHorizontal { get; set; }
        public int SubItemsExpandWidth { get; set; }
        public ToolStripItemCollection SubItems { get { return DropDownItems; } }
    }

    /// <summary>
    /// The caption of a tab; its Text becomes the text of the attached TabControlPanel.
    /// </summary>
    public class TabItem : Component
    {
        private Control m_AttachedControl;
        private string m_Text;
        public TabItem(IContainer container)
        {
            container.Add(this);
        }
        public string Name { get; set; }
        public Control AttachedControl
        {
            get { return m_AttachedControl; }
            set { m_AttachedControl = value; ShowText(); }
        }
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; ShowText(); }
        }
        private void ShowText()
        {
            if (m_AttachedControl != null && m_Text != null) m_AttachedControl.Text = m_Text;
        }
    }

    public class TabControlPanel : TabPage
    {
        private readonly ItemStyle m_Style = new ItemStyle();
        private TabItem m_TabItem;
        public ItemStyle Style { get { return m_Style; } }
        public TabItem TabItem
        {
            get { return m_TabItem; }
            set
            {
                m_TabItem = value;
                if (value != null && value.AttachedControl == null) value.AttachedControl = this;
            }
        }
    }

    /// <summary>
    /// Tab strip whose pages are the TabControlPanels added to Controls; Tabs lists their captions.
    /// </summary>
    public class TabControl : System.Windows.Forms.TabControl, ISupportInitialize
    {
        private readonly List<TabItem> m_Tabs = new List<TabItem>();
        public bool CanReorderTabs { get; set; }
        public Font SelectedTabFont { get; set; }
        public eTabStripStyle Style { get; set; }
        public eTabLayoutType TabLayoutType { get; set; }
        /// <summary>
        /// Tabs is a bare list, so adding a TabItem to it shows no tab here, whereas in DotNetBar
        /// the Tabs collection is what puts tabs on the strip.
        /// </summary>
        public List<TabItem> Tabs { get { return m_Tabs; } }
        public int SelectedTabIndex
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }
        public void BeginInit()
        {
        }
        public void EndInit()
        {
        }
    }

    public class LabelX : Label
    {
        public StringAlignment TextAlignment { get; set; }
    }

    public class ButtonX : Button
    {
        public eButtonColor ColorTable { get; set; }
    }
}

namespace DevComponents.DotNetBar.Controls
{
    public class TextBoxX : TextBox
    {
        private readonly ElementStyle m_Border = new ElementStyle();
        public ElementStyle Border { get { return m_Border; } }
    }
}
