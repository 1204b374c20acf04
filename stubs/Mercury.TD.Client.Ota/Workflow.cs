// Stand-in for the ALM client's workflow field collections: the Fields objects (Req_Fields,
// Test_Fields, Bug_Fields ...) that the client's workflow scripts hand on. Built over one entity
// from the project customization of its table; a field's Value reads and writes the entity.
using System.Collections.Generic;
using System.Linq;

namespace Mercury.TD.Client.Ota.QC9
{
    public class WorkflowFields : System.Dynamic.DynamicObject
    {
        /// <summary>Fields("NAME"): the collection's default member, as the client's scripts call it.</summary>
        public override bool TryInvoke(System.Dynamic.InvokeBinder binder, object[] args, out object result)
        {
            result = Field((string)args[0]);
            return true;
        }

        readonly List<WorkflowField> _fields;

        /// <summary>The active fields of the entity's table, in customization order.</summary>
        public WorkflowFields(Entity entity)
        {
            int order = 0;
            _fields = new CustomizationFields(entity.P).get_Fields(entity.Table).Cast<CustomizationField>().Where(f => f.IsActive)
                .Select(f => new WorkflowField(entity, f, ++order)).ToList();
        }

        public int Count => _fields.Count;
        public WorkflowField FieldById(int Index) => _fields[Index - 1];
        public WorkflowField Field(string FieldName) => _fields.First(f => AlmSite.Eq(f.FieldName, FieldName));
    }

    public class WorkflowField
    {
        readonly Entity _e;
        internal WorkflowField(Entity e, CustomizationField f, int order)
        {
            _e = e; FieldName = f.ColumnName; FieldLabel = f.UserLabel; IsRequired = f.IsRequired; ViewOrder = order; List = f.List;
        }

        public string FieldName { get; }
        public string FieldLabel { get; }
        public object Value { get => _e[FieldName]; set => _e[FieldName] = value; }
        public bool IsRequired { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public int ViewOrder { get; set; }
        public object List { get; set; }
    }
}
