using System.Collections.Generic;

namespace FenriZa.Client.Messages.Entities
{
    public class StyleEntity
    {
        public StyleEntity(int styleId)
        {
            StyleId = styleId;
            StyleItems = new List<StyleItemEntity>();
        }

        /// <summary>
        /// Setters are internal, so only this assembly can change the id or replace the list.
        /// </summary>
        public int StyleId { get; internal set; }
        public List<StyleItemEntity> StyleItems { get; internal set; }
    }

    public class StyleItemEntity
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
