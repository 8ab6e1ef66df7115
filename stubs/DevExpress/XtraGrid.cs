// STAND-IN: grade DevExpress (XtraGrid) usada pelo daemon, sobre o DataGridView do WinForms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public GridControl()
        {
            AutoGenerateColumns = false;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        public BaseView MainView { get; set; }
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public virtual void BeginInit()
        {
        }

        public virtual void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : BaseView
    {
        private GridControl _grid;

        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        /// <summary>
        /// Editable, ReadOnly and ShowGroupPanel are only stored and nothing reads them, unlike
        /// DevExpress, where they change what the grid allows and shows.
        /// </summary>
        public OpcoesComportamento OptionsBehavior { get; } = new OpcoesComportamento();
        public OpcoesVisualizacao OptionsView { get; } = new OpcoesVisualizacao();

        public event KeyEventHandler KeyDown;
        public event EventHandler DoubleClick;

        public GridControl GridControl
        {
            get => _grid;
            set
            {
                _grid = value;
                _grid.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
                _grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) DoubleClick?.Invoke(this, e); };
            }
        }

        public int SelectedRowsCount => _grid.SelectedRows.Count;

        public object GetFocusedRow() => _grid.CurrentRow?.DataBoundItem;

        /// <summary>
        /// Cria na grade as colunas visíveis, na ordem de VisibleIndex.
        /// </summary>
        public override void EndInit()
        {
            // Columns reach the grid only here, so columns added to Columns later never appear,
            // unlike DevExpress, where they show at once.
            foreach (var coluna in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
                _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = coluna.Name, HeaderText = coluna.Caption, DataPropertyName = coluna.FieldName });
        }
    }

    public class OpcoesComportamento
    {
        public bool Editable { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class OpcoesVisualizacao
    {
        public bool ShowGroupPanel { get; set; }
    }
}
