using System;

namespace SelriVan.Comm
{
    /// <summary>
    /// Atributo que identifica cada clase de instrumento con
    /// el Id de cada modelo correspondiente en la BD.
    /// Cada instrumento tendrá un identificador único y se buscarán
    /// en los ensamblados SelriVan.Comm.*.dll de la carpeta de la aplicación.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModelIdAttribute : Attribute
    {
        private int id;
        /// <summary>
        /// The id must match the ModeloId of the instrument model row in the database; CommHelper
        /// finds plug-in classes only by this attribute.
        /// </summary>
        public ModelIdAttribute(int id)
        {
            this.id = id;
        }

        public int InstrumentId
        {
            get { return id; }
        }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModelNameAttributte : Attribute
    {
        private string name;
        public ModelNameAttributte(string name)
        {
            this.name = name;
        }

        public string ModelName
        {
            get { return name; }
        }
    }

    /// <summary>
    /// Holds a second model name for the same class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModelNameAlternativeAttributte : Attribute
    {
        private string name;
        public ModelNameAlternativeAttributte(string name)
        {
            this.name = name;
        }

        public string ModelName
        {
            get { return name; }
        }
    }
}
