/*
 * Holds a group's identifier and name as two settable strings, both filled by the constructor.
 */
namespace SelriVan.Model.Dto
{
    public class GroupDto
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public GroupDto(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
