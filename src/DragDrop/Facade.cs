using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.DragDrop
{
    public enum DropType { MOVE }

    public delegate DragDropEffects DropEffectDlg(object obj, IBaseParam param);
    public delegate void DropDlg(object obj, IBaseParam param);

    /// <summary>
    /// Keeps for each control the data it takes by drop or paste, and hands that data to it. The data
    /// comes from the drag, or from the clipboard when there is none; data of a type is found stored
    /// under that type or as an array of it.
    /// </summary>
    public static class Facade
    {
        private class Registration
        {
            public Type DataType;
            public DropType? DropType;
            public int Priority;
            public string NameOne;
            public string NameMany;
            public DropEffectDlg Effect;
            public DropDlg Drop;
        }

        private static readonly Dictionary<Control, List<Registration>> s_registrations = new Dictionary<Control, List<Registration>>();

        public static void addSupportedDrop(Control control, Type dataType, int priority, string nameOne, string nameMany,
            DropEffectDlg effect, DropDlg drop)
        {
            Add(control, dataType, null, priority, nameOne, nameMany, effect, drop);
        }

        public static void addSupportedDrop(Control control, Type dataType, DropType dropType, int priority, string nameOne,
            string nameMany, DropEffectDlg effect, DropDlg drop)
        {
            Add(control, dataType, dropType, priority, nameOne, nameMany, effect, drop);
        }

        public static void removeSupportedDrop(Control control)
        {
            s_registrations.Remove(control);
        }

        public static DragDropEffects getDropEffect(Control control, DragEventArgs e, DropType? dropType)
        {
            object data;
            Registration registration = Find(control, e, dropType, out data);
            return registration == null ? DragDropEffects.None : registration.Effect(data, null);
        }

        /// <summary>
        /// A plain drop of a drag item hands the callback the item's array; a MOVE drop the drag item.
        /// </summary>
        public static void doDropAction(Control control, DragEventArgs e, DropType? dropType = null)
        {
            object data;
            Registration registration = Find(control, e, dropType, out data);
            if (registration == null) return;
            DragItem item = data as DragItem;
            registration.Drop(item != null && dropType == null ? item.Items : data, null);
        }

        /// <summary>
        /// The copy type of the drag item taken, REFERENCE for a bare array, NONE when nothing is.
        /// </summary>
        public static CopyType getCopyType(Control control, DragEventArgs e)
        {
            object data;
            if (Find(control, e, null, out data) == null) return CopyType.NONE;
            DragItem item = data as DragItem;
            return item == null ? CopyType.REFERENCE : item.CopyType;
        }

        /// <summary>
        /// "Paste 3 notes", or null when nothing the control takes is there.
        /// </summary>
        public static string getPasteText(Control control, DragEventArgs e)
        {
            object data;
            Registration registration = Find(control, e, null, out data);
            if (registration == null) return null;
            DragItem item = data as DragItem;
            int count = (item != null ? item.Items : (Array)data).Length;
            return string.Format(LanguageService.GetString("Common.Menu.PasteItems"), count,
                count == 1 ? registration.NameOne : registration.NameMany);
        }

        private static void Add(Control control, Type dataType, DropType? dropType, int priority, string nameOne,
            string nameMany, DropEffectDlg effect, DropDlg drop)
        {
            List<Registration> registrations;
            if (!s_registrations.TryGetValue(control, out registrations))
                s_registrations[control] = registrations = new List<Registration>();
            registrations.Add(new Registration
            {
                DataType = dataType, DropType = dropType, Priority = priority, NameOne = nameOne, NameMany = nameMany,
                Effect = effect, Drop = drop
            });
        }

        /// <summary>
        /// The registration of the highest priority whose data is there, and that data.
        /// </summary>
        private static Registration Find(Control control, DragEventArgs e, DropType? dropType, out object data)
        {
            data = null;
            IDataObject source = e != null ? e.Data : Clipboard.GetDataObject();
            List<Registration> registrations;
            if (source == null || !s_registrations.TryGetValue(control, out registrations)) return null;
            foreach (Registration registration in registrations.Where(r => r.DropType == dropType).OrderByDescending(r => r.Priority))
            {
                data = source.GetData(registration.DataType) ?? source.GetData(registration.DataType.MakeArrayType());
                if (data != null) return registration;
            }
            return null;
        }
    }
}
