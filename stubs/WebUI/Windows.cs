// Stand-in for the framework the library is built on: its windows. A page creates a window, hands
// it its controls and itself, and passes on its Init and Load and the submit button's Click; the
// page shows CurrentFormState and ErrorContent.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataInterfaces;
using FenviTec.Publisher.Data.DataManagers;

namespace FenviTec.Publisher.WebUI.Windows
{
    public class UcFormWindow
    {
        public UcFormWindow()
        {
            DropDownFirstText = "-- Select --";
        }

        public Page UcPage { get; set; }
        public Button SubmitButton { get; set; }
        public string CurrentFormState { get; set; }
        public string ErrorContent { get; set; }

        /// <summary>
        /// The class whose constants are the form-validation keys that this window may use.
        /// </summary>
        public Type FormValKeysType { get; set; }

        public string DropDownFirstText { get; set; }

        public virtual void OnInit(object sender, EventArgs e)
        {
        }

        public virtual void OnLoad(object sender, EventArgs e)
        {
        }

        public virtual void SubmitClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lists the stored values of a form-validation key that FormValKeysType defines, after a
        /// first item with the given text and value.
        /// </summary>
        public void PopulateDropDownListFromFormVal(DropDownList dropDownList, string formValKey, string firstText, string firstValue)
        {
            if (FormValKeysType.GetField(formValKey) == null)
            {
                throw new ArgumentException(FormValKeysType.Name + " defines no key " + formValKey + ".");
            }
            dropDownList.Items.Clear();
            dropDownList.Items.Add(new ListItem(firstText, firstValue));
            foreach (FormValidationsFormValidation value in new EmFormValidations().SelectChildrenByFilterExpressions("FormValKey=" + formValKey).Items)
            {
                dropDownList.Items.Add(value.Value);
            }
        }

        /// <summary>
        /// Sets the edited values on the stored child with this ID and saves it; returns its ID, 0
        /// when not saved.
        /// </summary>
        protected static int SaveValues<T, TChild>(EmBase<T, TChild> manager, int id, IDictionary values)
            where T : class, IEntityCollection<TChild>, new()
            where TChild : class, IEntity, new()
        {
            TChild child = manager.SelectChildById(id);
            foreach (DictionaryEntry value in values)
            {
                PropertyInfo property = typeof(TChild).GetProperty((string)value.Key);
                property.SetValue(child, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.CurrentCulture));
            }
            return manager.Update(child);
        }
    }

    /// <summary>
    /// Edits the person that SelectedValue names in a DetailsView; the edit is saved unless
    /// DvControlItemUpdating cancelled it.
    /// </summary>
    public class UcDvPersonDetailWindow : UcFormWindow
    {
        private readonly EmPeople _personManager = new EmPeople();

        public DetailsView DvControl { get; set; }
        public Label ErrorContentLabel { get; set; }
        public int SelectedValue { get; set; }

        public override void OnInit(object sender, EventArgs e)
        {
            DvControl.ItemUpdating += DvControlItemUpdating;
            DvControl.ModeChanging += (source, args) =>
            {
                DvControl.ChangeMode(args.NewMode);
                Bind();
            };
        }

        public override void OnLoad(object sender, EventArgs e)
        {
            if (!UcPage.IsPostBack)
            {
                Bind();
            }
        }

        protected virtual void DvControlItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            if (SaveValues(_personManager, SelectedValue, e.NewValues) > 0)
            {
                CurrentFormState = "saved";
                DvControl.ChangeMode(DetailsViewMode.ReadOnly);
                Bind();
            }
            else
            {
                ErrorContentLabel.Text = _personManager.Message;
                ErrorContentLabel.Visible = true;
            }
        }

        private void Bind()
        {
            DvControl.DataSource = new[] { _personManager.SelectPersonById(SelectedValue) };
            DvControl.DataBind();
        }
    }

    /// <summary>
    /// Edits people in a GridView keyed by Em.IdFieldName; a row is saved unless
    /// GvControlRowUpdating cancelled it.
    /// </summary>
    public class UcGvPeopleEditWindow : UcFormWindow
    {
        public UcGvPeopleEditWindow()
        {
            Em = new EmPeople();
        }

        public EmPeople Em { get; private set; }
        public GridView GvControl { get; set; }
        public Label ErrorContentLabel { get; set; }

        public override void OnInit(object sender, EventArgs e)
        {
            GvControl.DataKeyNames = new[] { Em.IdFieldName };
            GvControl.RowEditing += (source, args) => Bind(args.NewEditIndex);
            GvControl.RowCancelingEdit += (source, args) => Bind(-1);
            GvControl.RowUpdating += GvControlRowUpdating;
            GvControl.RowUpdating += SaveRow;
        }

        public override void OnLoad(object sender, EventArgs e)
        {
            if (!UcPage.IsPostBack)
            {
                Bind(-1);
            }
        }

        protected virtual void GvControlRowUpdating(object sender, GridViewUpdateEventArgs e)
        {
        }

        private void SaveRow(object sender, GridViewUpdateEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            if (SaveValues(Em, (int)e.Keys[Em.IdFieldName], e.NewValues) > 0)
            {
                CurrentFormState = "saved";
                Bind(-1);
            }
            else
            {
                ErrorContentLabel.Text = Em.Message;
                ErrorContentLabel.Visible = true;
            }
        }

        private void Bind(int editIndex)
        {
            GvControl.EditIndex = editIndex;
            GvControl.DataSource = Em.Select(null, null, null);
            GvControl.DataBind();
        }
    }

    /// <summary>
    /// Shows the header that SelectedValue names through Em, and the rows of the same invoice
    /// through GvType's Select.
    /// </summary>
    public class UcDvTransactionHeaderDetailWindowBase<T, TChild, TG, TGChild> : UcFormWindow
        where T : class, IEntityCollection<TChild>, new()
        where TChild : class, IEntity, new()
        where TG : class, IEntityCollection<TGChild>, new()
        where TGChild : class, IEntity, new()
    {
        private const string InvoiceNoFieldName = "InvoiceNo";

        public EmBase<T, TChild> Em { get; set; }
        public EmBase<TG, TGChild> GvType { get; set; }
        public DetailsView DvControl { get; set; }
        public GridView GvControl { get; set; }
        public int SelectedValue { get; set; }

        public override void OnLoad(object sender, EventArgs e)
        {
            TChild header = Em.SelectChildById(SelectedValue);
            DvControl.DataSource = new[] { header };
            DvControl.DataBind();
            object invoiceNo = typeof(TChild).GetProperty(InvoiceNoFieldName).GetValue(header);
            GvControl.DataSource = GvType.Select(null, null, InvoiceNoFieldName + "=" + invoiceNo);
            GvControl.DataBind();
        }
    }
}
