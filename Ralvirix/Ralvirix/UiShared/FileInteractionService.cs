/*
 * Opens a Windows open-file dialog limited to existing .stl, .ply, .obj and .dcm files. Each
 * chosen path is wrapped in a new instance of the requested FileMeta type. Both selection methods
 * build their dialog through CreateOpenDialog and report any exception through
 * ExceptionErrorHandling instead of throwing.
 */
using System;
using System.Collections.Generic;
using at2.DotNet;
using Microsoft.Win32;
using Ralvirix.Models;

namespace Ralvirix.UiShared
{
  public interface IFileInteractionService
  {
    T SelectFileSynchronous<T>() where T : FileMeta, new();
    ICollection<T> SelectFilesSynchronous<T>() where T : FileMeta, new();
  }


  public class FileInteractionService : IFileInteractionService
  {
    public T SelectFileSynchronous<T>() where T : FileMeta, new()
    {
      // Stays null when the user cancels or an exception occurs.
      T retval = default;

      try
      {
        var dialog = CreateOpenDialog(pMultiselect: false);

        // ShowDialog returns false or null when no file is chosen, so only an explicit true counts
        // as a selection.
        bool? selected = dialog.ShowDialog();

        if (selected == true)
        {
          var file = new T();
          file.Path = dialog.FileName;

          retval = file;
        }
      }
      catch (Exception e)
      {
        ExceptionErrorHandling.DealMessageError(e);
      }

      return retval;
    }


    public ICollection<T> SelectFilesSynchronous<T>() where T : FileMeta, new()
    {
      // Cancelling or an error yields an empty list, never null.
      var retval = new List<T>();
      try
      {
        var dialog = CreateOpenDialog(pMultiselect: true);

        bool? selected = dialog.ShowDialog();

        if (selected == true)
        {
          foreach(var file in dialog.FileNames)
          {
            retval.Add(new T() { Path = file });
          }
        }
      }
      catch (Exception e)
      {
        ExceptionErrorHandling.DealMessageError(e);
      }

      return retval;
    }


    protected OpenFileDialog CreateOpenDialog(bool pMultiselect)
    {
      var dialog = new OpenFileDialog() { Multiselect = pMultiselect };
      dialog.CheckFileExists = true;
      dialog.CheckPathExists = true;
      dialog.Filter = "unterstützte|*.stl;*.ply;*.obj;*.dcm";

      return dialog;
    }
  }
}
