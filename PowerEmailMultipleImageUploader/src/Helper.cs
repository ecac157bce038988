/*
 * Flattens an exception chain into one string by walking outward-in through each InnerException,
 * writing every message and stack trace on their own lines.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel.DomainServices.Client;

using System.Windows;

namespace PowerEmailMultipleImageUploader
{
    public static class Helper
    {
        public static string ConvertToString(Exception exception)
        {
            string separator = string.Empty;
            StringBuilder strBuilder = new StringBuilder();
            while (exception != null)
            {
                strBuilder.Append(separator)
                      .AppendLine(exception.Message)
                      .AppendLine(exception.StackTrace);
                // Only the inner entries get the arrow prefix, so the outermost starts flush.
                separator = "------>";
                exception = exception.InnerException;  
            }
            return strBuilder.ToString();
        }
    }
}
