/*
 * Saves a form's screen location and client size to app settings when it closes, and restores them
 * when a form is assigned. Assigning Form reads values keyed by the form's Name and hooks
 * FormClosing and FormClosed. Closing writes and saves the values. The closed event then unhooks
 * both handlers and clears the field. A maximized form is stored with a 1x1 size marker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
   public class FormStatePersister : IFormStatePersister, IDisposable
   {
      private readonly IAppSettings    appSettings;
      private readonly IScreenValidator screenValidator;
      private Form                     form;

      /// <summary>Gets the form being operated on.</summary>
      public Form Form
      {
         get { return form; }
         set
         {
            form = value;
            if (form != null)
            {
               RestoreForm();
               RegisterEvents();
            }
         }
      }

      public FormStatePersister(IAppSettings appSettings, IScreenValidator screenValidator)
      {
         this.appSettings     = appSettings;
         this.screenValidator = screenValidator;
      }

      /// <summary>
      /// Set the location and size of the form.
      /// </summary>
      private void RestoreForm()
      {
         Point formLocation = appSettings.Get<Point>(form.Name + "Location");
         Size  formSize     = appSettings.Get<Size> (form.Name + "Size");
         // An empty size, which is what a minimized close stores, leaves the form's own start
         // position and size untouched.
         if (!formSize.IsEmpty)
         {
            // Nothing is applied unless the screen validator reports the saved location as
            // visible.
            if (screenValidator.IsVisible(formLocation))
            {
               form.StartPosition = FormStartPosition.Manual;
               form.Location      = formLocation;
               // Width 1 is the marker OnFormClosing writes for a maximized form. The stored
               // working-area origin picks the screen, then the form maximizes there.
               if (formSize.Width == 1)
               {
                  form.WindowState   = FormWindowState.Maximized;
               }
               else
               {
                  form.ClientSize = formSize;
               }
            }
         }
      }

      private void OnFormClosing(object sender, FormClosingEventArgs e)
      {
         // Save the location and size of the form.
         Point formLocation = form.Location;
         Size  formSize     = form.ClientSize;
         // Storing empty values here makes the next RestoreForm skip restoring entirely.
         if (form.WindowState == FormWindowState.Minimized)
         {
            // Don't save if minimized by user.
            formLocation = Point.Empty;
            formSize     = Size.Empty;
         }
         else if (form.WindowState == FormWindowState.Maximized)
         {
            // Save form location and size when maximized. Delibrately set mini
            // width to 1 so that persister knows that the form should be
            // maximized.
            Screen formScreen = Screen.FromControl(form);
            formLocation = formScreen.WorkingArea.Location;
            formSize     = new Size(1, 1);
         }
         // These keys match those read in RestoreForm, so forms with the same Name share saved
         // state.
         appSettings.Set(form.Name + "Location", formLocation);
         appSettings.Set(form.Name + "Size",     formSize);
         appSettings.Save();
      }

      private void OnFormClosed(object sender, FormClosedEventArgs e)
      {
         // FormClosed follows FormClosing, so settings are already saved before the handlers are
         // removed.
         UnregisterEvents();
      }

      private void RegisterEvents()
      {
         form.FormClosing += OnFormClosing;
         form.FormClosed  += OnFormClosed;
      }

      private void UnregisterEvents()
      {
         if (form != null)
         {
            form.FormClosing -= OnFormClosing;
            form.FormClosed  -= OnFormClosed;
            form              = null;
         }
      }

      ~FormStatePersister()
      {
         Dispose(false);
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         // On the finalizer path the form is not touched.
         if (disposing)
         {
            // Get rid of managed resources.
            UnregisterEvents();
         }
      }
   }
}
