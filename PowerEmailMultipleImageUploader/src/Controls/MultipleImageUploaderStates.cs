/*
 * Declares two enums in the Controls namespace: ClickAction with Select and Cancel, and
 * MultipleImageUploaderStates with six values: Add, Delete, Retrieve, Normal, DragOver and
 * DragOut.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ImageTools.Controls;
using ImageTools.IO.Common;
using ImageTools;
using System.Windows.Browser;
using PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages;
using PowerEmailMultipleImageUploader.Controls;
using ImageTools.Utils;
using ImageTools.Filtering;
using TelriNia.Xrm.PowerPack;
using System.Net.Browser;

namespace PowerEmailMultipleImageUploader.Controls
{
    public enum ClickAction { Select, Cancel }
    public enum MultipleImageUploaderStates { Add, Delete, Retrieve, Normal, DragOver, DragOut }
}
