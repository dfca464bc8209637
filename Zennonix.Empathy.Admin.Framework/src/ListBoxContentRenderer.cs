using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
   /// <summary>
   /// Renders how the items in a ListBox are drawn. It hooks itself into a
   /// ListBox and controls the rendering of its items. Measuring and drawing
   /// of each item is delegated to the supplied item renderer.
   /// </summary>
   public class ListBoxContentRenderer<T> : IDisposable
   {
      private readonly ListBox                 listBox;
      private readonly IListBoxItemRenderer<T> itemRenderer;
      private          IEnumerable<T>          content;

      /// <summary>Gets or sets the collection of items in the ListBox.</summary>
      public IEnumerable<T> Content
      {
         get { return content; }
         set
         {
            // Supplying that value of null is equivalent to an empty collection.
            content = value ?? new T[] {};
            Refresh();
         }
      }

      /// <summary>Initializes an instance of the class.</summary>
      public ListBoxContentRenderer(ListBox listBox, IListBoxItemRenderer<T> itemRenderer)
      {
         if (listBox == null)
         {
            throw new ArgumentNullException(nameof(listBox));
         }
         if (itemRenderer == null)
         {
            throw new ArgumentNullException(nameof(itemRenderer));
         }
         this.listBox      = listBox;
         this.itemRenderer = itemRenderer;
         // Variable owner draw is what makes the ListBox raise MeasureItem for each item, so rows
         // can differ in height.
         listBox.DrawMode  = DrawMode.OwnerDrawVariable;
         listBox.MeasureItem += OnMeasureItem;
         listBox.DrawItem    += OnDrawItem;
      }

      ~ListBoxContentRenderer()
      {
         Dispose(false);
      }

      /// <summary>Get rid of unmanaged and manage resources.</summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Disposes of all resources.
      /// </summary>
      /// <param name="disposing">flags managed resources should be released.</param>
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Get rid of managed resources.
            listBox.MeasureItem -= OnMeasureItem;
            listBox.DrawItem    -= OnDrawItem;
            // Items are still in the ListBox here, so their PropertyChanged handlers can be found
            // and removed.
            UnregisterPropertyChanged();
         }
      }

      /// <summary>Refreshes the list box items.</summary>
      private void Refresh()
      {
         // Handlers are found through listBox.Items, so they must be removed before the items are
         // cleared and added after the new ones are in.
         UnregisterPropertyChanged();
         UpdateItems();
         RegisterPropertyChanged();
      }

      /// <summary>Update the items in the ListBox.</summary>
      private void UpdateItems()
      {
         // This keeps the scroll position, not the selection. It is restored only if still in
         // range. For example, top index 8 with a new list of 5 items leaves the list at its
         // default position.
         int topIndex = listBox.TopIndex;
         listBox.BeginUpdate();
         listBox.Items.Clear();
         foreach (T row in Content)
         {
            listBox.Items.Add(row);
         }
         if (topIndex < listBox.Items.Count)
         {
            listBox.TopIndex = topIndex;
         }
         listBox.EndUpdate();
      }

      private void RegisterPropertyChanged()
      {
         foreach (object item in listBox.Items)
         {
            INotifyPropertyChanged itemChangeTracker = item as INotifyPropertyChanged;
            if (itemChangeTracker != null)
            {
               itemChangeTracker.PropertyChanged += OnPropertyChanged;
            }
         }
      }

      private void UnregisterPropertyChanged()
      {
         foreach (object item in listBox.Items)
         {
            INotifyPropertyChanged itemChangeTracker = item as INotifyPropertyChanged;
            if (itemChangeTracker != null)
            {
               itemChangeTracker.PropertyChanged -= OnPropertyChanged;
            }
         }
      }

      private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // IndexOf returns -1 once the sender is no longer listed, so nothing is invalidated. Only
         // that row is repainted.
         int itemIndex = listBox.Items.IndexOf(sender);
         if (itemIndex >= 0)
         {
            Rectangle itemBounds = listBox.GetItemRectangle(itemIndex);
            listBox.Invalidate(itemBounds);
         }
      }

      private void OnMeasureItem(object sender, MeasureItemEventArgs e)
      {
         // The cast holds because Items is only filled from Content.
         T   item = (T)listBox.Items[e.Index];
         Size size = itemRenderer.Measure(item);
         e.ItemWidth  = size.Width;
         e.ItemHeight = size.Height;

         try
         {
            // If the item has a description, set the item height.
            PropertyInfo prop = item.GetType().GetProperty("Description");
            if (prop != null)
            {
               object val = prop.GetValue(item);
               if (val != null)
               {
                  var lines = val.ToString().Split('\n');
                  if (lines.Length > 1)
                  {
                     e.ItemHeight += 12 * (lines.Length - 1);
                  }
               } 
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// Ensure the ListBox item's background is drawn.
      /// </summary>
      protected virtual void OnDrawItem(object sender, DrawItemEventArgs e)
      {
         e.DrawBackground();
         // Index is -1 when the list is empty, but the background and focus rectangle are still
         // drawn.
         if (e.Index >= 0)
         {
            T item = (T)listBox.Items[e.Index];
            itemRenderer.Draw(item, e);
         }
         e.DrawFocusRectangle();
      }
   }
}
