/*
 * Provides the common frame for editing one stored object. It applies its style, wires the Open,
 * Save, Save As and Delete buttons found in its template to handlers that use the configuration
 * database and show prompts, and leaves loading and writing to subclasses through OpenObject,
 * SaveObject, RemoveObject and SetDisplayType. Subclasses set tag, title and modelType and assign
 * model, which every handler reads. Each handler catches its own exceptions and reports them
 * through Prompt.
 */
using TalriTia;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinApp.Views
{
    public abstract class ObjectView : ContentControl
    {
        protected ObjectType model;
        protected ObjectViewFactory factory;
        protected ObjectCategory objectCategory;
        protected abstract void OpenObject(string id);
        protected abstract void SaveObject(string id);
        protected string tag = "unknown";
        protected string title = "unknown";
        protected string modelType = "unknown";
        protected string displayType = "unknown";
        protected PricingSchedule pricingSchedule = new PricingSchedule();

        public ObjectView() 
        {
            // FindResource throws if no resource keyed ObjectView can be found, so that style must
            // be reachable from this control.
            Style style = FindResource("ObjectView") as Style;
            Style = style;

            pricingSchedule = new PricingSchedule();
        }

        public override void OnApplyTemplate() 
        {
            base.OnApplyTemplate();

            // Each template part is optional: a template without one simply leaves that action
            // out. title is read here, after subclass constructors have assigned it.
            TextBlock itemTitle = GetTemplateChild("PART_Title") as TextBlock;
            if (itemTitle != null)
            {
                itemTitle.Text = title;
            }

            Button openButton = GetTemplateChild("PART_Open") as Button;
            if (openButton != null)
            {
                openButton.Click += Open_Handler;
            }

            Button saveButton = GetTemplateChild("PART_Save") as Button;
            if (saveButton != null)
            {
                saveButton.Click += Save_Handler;
            }

            Button saveAsButton = GetTemplateChild("PART_SaveAs") as Button;
            if (saveAsButton != null)
            {
                saveAsButton.Click += SaveAs_Handler;
            }

            Button deleteButton = GetTemplateChild("PART_Delete") as Button;
            if (deleteButton != null)
            {
                deleteButton.Click += Delete_Handler;
            }
        }

        protected void AddTitleButton(RoutedEventHandler handler, string content, object toolTip = null)
        {
            Button button = new Button() { Content = content };
            button.Click += handler;
            if (toolTip != null)
            {
                button.ToolTip = toolTip;
            }
            AddTitleItem(button);
        }

        protected void AddTitleItem(UIElement item)
        {
            // GetTemplateChild returns null before the template is applied, so items added earlier
            // are dropped.
            if (GetTemplateChild("PART_MenuBar") is Panel menuBar)
            {
                menuBar.Children.Add(item);
            }
        }

        private void Delete_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                // After the user confirms, the entry is deleted from the database under this
                // view's category; the view itself is left as it is.
                if (Prompt.DeleteFromDb(modelType, model.ID))
                {
                    WinDb.ConfigDb.DeleteEntry(model.ID, objectCategory);
                    Prompt.Success("Entry " + model.ID + " deleted.");
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not delete " + modelType + " " + model.ID + "\n" + ex.Message);
            }
        }

        private void SaveAs_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                string newID;
                // The current ID is passed to the prompt; a false return leaves everything
                // unchanged.
                if (Prompt.SaveAs(modelType, out newID, model.ID))
                {
                    bool write = true;
                    if ( WinDb.ConfigDb.EntryExists(newID, objectCategory) )
                    {
                        write = Prompt.OKCancel("Overwriting", "Entry " + newID + " already exists. Do you want to overwrite?");
                    }
                    if (write)
                    {
                        // Order matters: RemoveObject gets the old ID before the model is renamed,
                        // SetDisplayType may still throw and skip the write, and reopening under
                        // the new ID reloads the saved entry into the view.
                        RemoveObject(model.ID);

                        model.ID = newID;
                        SetDisplayType();

                        SaveObject(newID);

                        Prompt.Success("Database entry successfully saved! ID: " + newID);

                        Open(newID);
                    }
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void Save_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                string id = model.ID;
                if (Prompt.WriteToDb(modelType + " " + id))
                {
                    bool write = true;
                    try 
                    {
                        // A failed validation does not stop the save: the user may choose to write
                        // the entry anyway.
                        model.Set(WinDb.ConfigDb, true); // validate
                    }
                    catch(Exception ex)
                    {
                        string msg = "The current entry you are trying to save is invalid because:\n" + ex.Message + "\n";
                        write = Prompt.OKCancel("Invalid entry", msg + "Do you want to save the entry anyway?");
                    }

                    if (write)
                    {
                        // Runs right before the write so the stored display text matches the
                        // current Type.
                        SetDisplayType();
                        SaveObject(id);
                        Prompt.Success("Database entry successfully saved! ID: " + id);
                    }
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void Open_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                string id;
                // GetObjectID returns false when no ID was picked, and then nothing is opened.
                if (factory.GetObjectID(tag, out id))
                {
                    Open(id); ;
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open " + modelType + "\n" + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void Open(string id)
        {
            // The wait cursor covers the load and is cleared in finally whether OpenObject
            // succeeds or throws; the exception reaches the calling handler.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                OpenObject(id);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally 
            {
                Mouse.OverrideCursor = null;
            }
        }

        protected virtual void RemoveObject(string id)
        {
            // Default for views that do not override removal: Save As stops here with this error
            // before renaming or writing.
            throw new Exception("Remove not supported");
        }

        protected virtual void SetDisplayType() 
        {
            // Copies the displayType field, which stays "unknown" unless a subclass changes it.
            model.DisplayType = displayType; 
        }
    }
}
