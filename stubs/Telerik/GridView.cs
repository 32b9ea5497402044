// Stand-in for Telerik UI for WPF's RadGridView (not served here), built on WPF's DataGrid, with
// only the members that src/ uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        /// <summary>
        /// The cell last made current through GridViewCell.IsCurrent.
        /// </summary>
        public new GridViewCell? CurrentCell { get; internal set; }

        /// <summary>
        /// Reports right clicks on the cells too, which WPF's cells mark as handled.
        /// </summary>
        public new event MouseButtonEventHandler MouseRightButtonDown
        {
            add { AddHandler(MouseRightButtonDownEvent, value, true); }
            remove { RemoveHandler(MouseRightButtonDownEvent, value); }
        }

        /// <summary>
        /// Re-reads the items and rebuilds the rows.
        /// </summary>
        public void Rebind()
        {
            Items.Refresh();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }
    }

    /// <summary>
    /// Shows DataMemberBinding's value as text, or the row's item through CellTemplate.
    /// </summary>
    public class GridViewDataColumn : DataGridTemplateColumn
    {
        public BindingBase? DataMemberBinding { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            GridViewCell gridViewCell = new GridViewCell();
            if (DataMemberBinding != null)
            {
                gridViewCell.SetBinding(GridViewCell.ValueProperty, DataMemberBinding);
            }

            if (CellTemplate != null)
            {
                gridViewCell.ContentTemplate = CellTemplate;
                gridViewCell.Content = dataItem;
            }
            else
            {
                TextBlock textBlock = new TextBlock();
                textBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(GridViewCell.Value)) { Source = gridViewCell });
                gridViewCell.Content = textBlock;
            }

            return gridViewCell;
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow { }

    public class GridViewCell : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(GridViewCell));

        public object? Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// True while this is its grid's CurrentCell; setting it true makes it so.
        /// </summary>
        public bool IsCurrent
        {
            get { return this.ParentOfType<RadGridView>()?.CurrentCell == this; }
            set
            {
                RadGridView? grid = this.ParentOfType<RadGridView>();
                if (grid != null && value != IsCurrent)
                {
                    grid.CurrentCell = value ? this : null;
                }
            }
        }
    }
}
