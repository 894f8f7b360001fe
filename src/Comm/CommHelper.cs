using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using SelriVan.Model.Repositories;
using SelriVan.Model;
using SelriVan.Core.Services.LoggingService;


namespace SelriVan.Comm
{
    /// <summary>
    /// Clase Helper para el módulo de comunicaciones.
    /// Busca en tiempo de ejecución las clases que implementan la interface
    /// IInstrument dentro del ensamblado actual y de los ensamblados SelriVan.Comm.*.dll
    /// de la carpeta de la aplicación.
    /// Para que pueda ser encontrada, la clase que implementa IInstrument debe estar
    /// decorada con un atributo ModelIdAttribute con el id único de modelo para
    /// ser encontrada.
    /// </summary>
    public class CommHelper
    {
        /// <summary>
        /// Cached list of plug-in types, shared by all callers and rebuilt only on refresh or when
        /// null.
        /// </summary>
        static ReadOnlyCollection<Type> instrumentsList;
        
        /// <summary>
        /// Retorna la lista de tipos que implementan IInstrument.
        /// </summary>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public static ReadOnlyCollection<Type> GetAvailableInstruments(bool refresh)
        {
            // Scans this assembly first, then every SelriVan.Comm.*.dll next to it; the same file
            // name pattern can match this assembly itself, adding its types twice.
            if (instrumentsList == null || refresh)
            {
                List<Type> list = new List<Type>();
                Assembly target = Assembly.GetExecutingAssembly();
                GetInstrumentTypesFromAssembly(target, ref list);
                string[] commDLLs = Directory.GetFiles(Path.GetDirectoryName(target.Location), "SelriVan.Comm.*.dll");
                foreach (string commDLL in commDLLs)
                {
                    // LoadFrom keeps each assembly loaded for the life of the process; a load
                    // failure propagates to the caller.
                    GetInstrumentTypesFromAssembly(Assembly.LoadFrom(commDLL), ref list);
                }


                instrumentsList = new ReadOnlyCollection<Type>(list);
            }

            return instrumentsList;
        }

        /// <summary>
        /// Adds every class carrying ModelIdAttribute, whether or not it implements IInstrument;
        /// the cast happens only at creation.
        /// </summary>
        private static void GetInstrumentTypesFromAssembly(Assembly asm, ref List<Type> list)
        {
                // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot
                // load.
                foreach (Type type in asm.GetTypes())
                {
                    if (type.IsClass)
                    {
                        ModelIdAttribute idInfo = null;
                        foreach (var attr in type.GetCustomAttributes(true))
                        {
                            if (attr is ModelIdAttribute)
                                idInfo = attr as ModelIdAttribute;
                        }
                        if (idInfo != null)
                        {

                            list.Add(type);
                        }


                    }
                }
            }
        
        /// <summary>
        /// Retorna una instancia del implementador de IInstrument para el ModelId requerido.
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="instrumento"></param>
        /// <returns></returns>
        public static IInstrument GetInstrumentModel(int modelId, Instrumento instrumento)
        {
            if (instrumentsList == null || instrumentsList.Count == 0)
            {
                GetAvailableInstruments(true);
            }
            foreach (Type type in instrumentsList)
            {
                object[] instrAtts = type.GetCustomAttributes(true);
                foreach (var attr in instrAtts)
                {
                    if (attr is ModelIdAttribute)
                    {
                        if ((attr as ModelIdAttribute).InstrumentId == modelId)
                        {
                            // The type needs a constructor taking an Instrumento, or
                            // CreateInstance throws.
                            return (IInstrument)Activator.CreateInstance(type,instrumento);
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Requires a public parameterless constructor; the failure is logged with the type name
        /// and rethrown.
        /// </summary>
        public static IInstrument GetInstrumentFromType(Type instrumentType)
        {
            try
            {
                return (IInstrument)Activator.CreateInstance(instrumentType);
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex.Message + Environment.NewLine + instrumentType.FullName);
                // Rethrowing ex this way resets the stack trace to this line.
                throw ex;
            }
        }

        public static IInstrument GetInstrumentFromType(Type instrumentType, params object[] args)
        {
            return (IInstrument)Activator.CreateInstance(instrumentType, args);
        }

        /// <summary>
        /// Maps id strings to model names; unparsable ids become 0 and unknown ids are skipped, so
        /// the result may be shorter than the input.
        /// </summary>
        public static String[] GetInstrumentNameFromInstrumentIds(String[] instrumentIds)
        {
            List<string> instrumentName = new List<string>();

            if (instrumentsList == null || instrumentsList.Count == 0)
            {
                GetAvailableInstruments(true);
            }

            for (int i = 0; i < instrumentIds.Length; i++)
            {
                int id = 0;
                int.TryParse(instrumentIds[i], out id);
                // Builds a full instance, with a null Instrumento, only to read its name.
                IInstrument instr = GetInstrumentModel(id, null);
                if (instr != null)
                {
                    instrumentName.Add(instr.ModelName);
                }
            }
            return instrumentName.ToArray();
        }
        
    }

}
