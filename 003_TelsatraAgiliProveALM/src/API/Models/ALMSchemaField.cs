using System;
using System.Collections.Generic;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Defines Summary Field Info for an AgiliProve Entity
    /// </summary>
    public class ALMSchemaField : IALMSchemaField, IDataModel
    {
        /// <summary>
        /// ALM Field Name
        /// </summary>
        public string ALMFldName { get; set; }

        /// <summary>
        /// AgiliProve List Name
        /// </summary>
        public string ALMListName { get; set; }

        /// <summary>
        /// AgiliProve Control Type
        /// </summary>
        public int ALMType { get; set; }

        /// <summary>
        /// AgiliProve Field Label
        /// </summary>
        public string ALMUserLabel { get; set; }

        /// <summary>
        /// Verify Only
        /// </summary>
        public bool IsVerify { get; set; } = false;

        /// <summary>
        /// Required
        /// </summary>
        public bool IsRequired { get; set; } = false;

        /// <summary>
        /// List is Multivalue
        /// </summary>
        public bool IsMultiValue { get; set; } = false;

        /// <summary>
        /// Can Filter
        /// </summary>
        public bool IsCanFilter { get; set; } = true;

        /// <summary>
        /// Create a more descriptive ToString Value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Joins field name, label, control type and list name with "::". The label comes
            // before the type, unlike the property order. Null strings print as empty, so name
            // "A", label "B", type 3 and no list give "A::B::3::".
            sb.AppendFormat("{0}::{1}::{2}::{3}",
                ALMFldName, ALMUserLabel, ALMType, ALMListName
                );
            return sb.ToString();
        }
    }
}
