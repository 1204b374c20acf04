/*
 * Describes one post-processing message by name, description and category.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class PostProcessMessage
    {
        public String Name { get; set; }

        public String Description { get; set; }

        public String Category { get; set; }

        public PostProcessMessage()
        {

        }
        public PostProcessMessage(string name, string description, string Category)
        {
            Name = name;
            Description = description;
            // The parameter Category hides the property, so the this qualifier is needed; without
            // it the value would be assigned to the parameter itself.
            this.Category = Category;
        }
    }
}
