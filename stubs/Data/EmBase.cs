// Stand-in for the framework the library is built on: its generic entity manager, which keeps each
// entity collection as one XML file in the App_Data folder under the running program's base folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using FenviTec.Publisher.Common;
using FenviTec.Publisher.Data.DataEntities;
using FenviTec.Publisher.Data.DataInterfaces;

namespace FenviTec.Publisher.Data.DataManagers
{
    public class EmBase<T, TChild>
        where T : class, IEntityCollection<TChild>, new()
        where TChild : class, IEntity, new()
    {
        private static readonly XmlSerializer Serializer = CreateSerializer();

        public TChild Child { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The entity's own name: the child type's name less the collection's, "Person" for people.
        /// </summary>
        public static string EntityName
        {
            get { return typeof(TChild).Name.Substring(typeof(T).Name.Length); }
        }

        public virtual string IdFieldName
        {
            get { return "ID"; }
        }

        /// <summary>
        /// The name other entities use for this one's ID, such as "PersonID".
        /// </summary>
        public virtual string ForeignKeyFieldName
        {
            get { return EntityName + "ID"; }
        }

        public virtual string OrdinalFieldName
        {
            get { return IdFieldName; }
        }

        public virtual string OrdinalSortDirection
        {
            get { return "ASC"; }
        }

        public virtual string DefaultFilterExpressions
        {
            get { return string.Empty; }
        }

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", typeof(T).Name + ".xml"); }
        }

        /// <summary>
        /// Stores the child under the next free ID and returns it.
        /// </summary>
        public int Insert(TChild child)
        {
            T collection = Load();
            child.ID = collection.Items.Select(i => i.ID).DefaultIfEmpty(0).Max() + 1;
            collection.Items.Add(child);
            Save(collection);
            return child.ID;
        }

        /// <summary>
        /// Replaces the stored child with the same ID and returns the ID; 0, with Message set, when
        /// there is none.
        /// </summary>
        public int Update(TChild child)
        {
            T collection = Load();
            int index = collection.Items.FindIndex(i => i.ID == child.ID);
            if (index < 0)
            {
                Message = EntityName + " " + child.ID + " not found.";
                return 0;
            }
            collection.Items[index] = child;
            Save(collection);
            return child.ID;
        }

        public int UpdateOrInsertChild(TChild child)
        {
            return child.ID > 0 ? Update(child) : Insert(child);
        }

        /// <summary>
        /// The child with this ID; when there is none, an empty child whose ID is 0, with Message set.
        /// </summary>
        public TChild SelectChildById(int id)
        {
            Child = Load().Items.FirstOrDefault(i => i.ID == id);
            if (Child == null)
            {
                Message = EntityName + " " + id + " not found.";
                Child = new TChild();
            }
            return Child;
        }

        /// <summary>
        /// The first child that matches the filter, or null.
        /// </summary>
        public TChild SelectChildByFilterExpressions(string filterExpressions)
        {
            Child = Filter(Load().Items, filterExpressions).FirstOrDefault();
            return Child;
        }

        public T SelectChildrenByFilterExpressions(string filterExpressions)
        {
            return new T { Items = Filter(Load().Items, filterExpressions).ToList() };
        }

        public virtual TChild[] Select(string sortExpression, string sortDirection, string filterExpressions)
        {
            return Sort(SelectChildrenByFilterExpressions(filterExpressions).Items, string.IsNullOrEmpty(sortExpression) ? OrdinalFieldName : sortExpression, sortDirection).ToArray();
        }

        public List<TChild> Sort(IEnumerable<TChild> children, string sortExpression, string sortDirection)
        {
            PropertyInfo property = typeof(TChild).GetProperty(sortExpression);
            return string.Equals(sortDirection, "DESC", StringComparison.OrdinalIgnoreCase)
                ? children.OrderByDescending(i => property.GetValue(i)).ToList()
                : children.OrderBy(i => property.GetValue(i)).ToList();
        }

        /// <summary>
        /// The largest stored value of the field plus one.
        /// </summary>
        public long GetNewMaxValue(string fieldName)
        {
            return GetNewMaxValue(Load().Items, fieldName);
        }

        /// <summary>
        /// The largest value of the field plus one, within the rows whose foreign key has this value.
        /// </summary>
        public long GetNewMaxValue(string fieldName, string foreignKeyFieldName, object value)
        {
            return GetNewMaxValue(Filter(Load().Items, foreignKeyFieldName + "=" + value), fieldName);
        }

        private static long GetNewMaxValue(IEnumerable<TChild> children, string fieldName)
        {
            PropertyInfo property = typeof(TChild).GetProperty(fieldName);
            return children.Select(i => Convert.ToInt64(property.GetValue(i))).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The children whose fields, formatted in the current culture, equal every argument's value.
        /// </summary>
        private static IEnumerable<TChild> Filter(IEnumerable<TChild> children, string filterExpressions)
        {
            List<Argument> args = DmBase.ParseFilterExpressions<T, TChild>(filterExpressions);
            if (args == null)
            {
                return children;
            }
            return children.Where(child => args.All(a => Convert.ToString(typeof(TChild).GetProperty(a.Name).GetValue(child), CultureInfo.CurrentCulture) == Convert.ToString(a.Value, CultureInfo.CurrentCulture)));
        }

        private static T Load()
        {
            if (!File.Exists(FilePath))
            {
                return new T();
            }
            using (FileStream stream = File.OpenRead(FilePath))
            {
                return (T)Serializer.Deserialize(stream);
            }
        }

        private static void Save(T collection)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream stream = File.Create(FilePath))
            {
                Serializer.Serialize(stream, collection);
            }
        }

        /// <summary>
        /// Each item is stored as an element named after the entity, such as Person in People.
        /// </summary>
        private static XmlSerializer CreateSerializer()
        {
            XmlAttributes attributes = new XmlAttributes();
            attributes.XmlElements.Add(new XmlElementAttribute(EntityName));
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(EntityCollection<TChild>), "Items", attributes);
            return new XmlSerializer(typeof(T), overrides);
        }
    }
}
