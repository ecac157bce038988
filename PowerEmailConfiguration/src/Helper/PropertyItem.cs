/*
 * Plain data holder with an identifier, a name and two string values, Value and OValue, and no
 * behavior of its own.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Json;

namespace TelriNia.Xrm.PowerPack.PowerEmailConfiguration
{
    public class PropertyItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string OValue { get; set; }
    }
}
