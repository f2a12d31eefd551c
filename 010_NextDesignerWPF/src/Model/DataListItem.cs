/*
 * Holds an integer id and a display name, both set by the constructor and writable afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace NextDesignerWPF.Model
{
    public class DataListItem
    {
        public int _id;
        public string _name;
        public int Id { get; set; }
        public string Name { get; set; }

        public DataListItem(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
