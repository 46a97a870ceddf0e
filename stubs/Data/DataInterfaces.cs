// Stand-in for the framework the library is built on: what its generic managers need to reach an
// entity's ID and a collection's items.
using System.Collections.Generic;

namespace FenviTec.Publisher.Data.DataInterfaces
{
    public interface IEntity
    {
        int ID { get; set; }
    }

    public interface IEntityCollection<TChild>
    {
        List<TChild> Items { get; set; }
    }
}
