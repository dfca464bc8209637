/*
 * Extension methods for WinForms combo boxes: one replaces the whole item list inside a
 * BeginUpdate/EndUpdate pair, and the other returns the first item a predicate accepts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
	public static class ComboBoxExtensions
	{
		public static void ReplaceItems<T>(this ComboBox comboBox, IEnumerable<T> items)
		{
			comboBox.BeginUpdate();
			try
			{
				comboBox.Items.Clear();
				if (items != null)
				{
					foreach (var item in items)
						comboBox.Items.Add(item);
				}
			}
			finally
			{
				comboBox.EndUpdate();
			}
		}

		public static T FindItem<T>(this ComboBox comboBox, Func<T, bool> match)
		{
			foreach (T item in comboBox.Items)
			{
				if (match(item))
					return item;
			}
			// No match, or an empty list, yields default(T), for example null for reference types.
			return default(T);
		}
	}
}
