// Stand-in for DevExpress XtraReports' report parameters: a named, typed value a report shows
// and passes to its data.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The value's type; a string unless set.</summary>
        public Type Type { get; set; } = typeof(string);

        public object Value { get; set; }

        /// <summary>Whether the created document lists the parameter.</summary>
        public bool Visible { get; set; } = true;
    }

    public class ParameterCollection : Collection<Parameter>
    {
        /// <summary>The parameter of that name, or null.</summary>
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }
}
