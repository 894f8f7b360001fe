using System;
using System.IO.Ports;
using System.Collections;
using System.Collections.Generic;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm
{
    /// <summary>
    /// Clase que gestiona los instrumentos para asegurarnos de que no se acceda 
    /// a un puerto que ya esta siendo accedido por otro thread.
    /// </summary>
    public class SerialManagerFactory
    {
        /// <summary>
        /// Lista de puertos serie abiertos.
        /// </summary>
        private static Hashtable ports;

        public static event EventHandler<EventArgs> ResetNeeded;
        /// <summary>
        /// Constructor estático
        /// </summary>
        static SerialManagerFactory()
        {
            ports = new Hashtable();
        }

        /// <summary>
        /// Returns a new manager for an unused key; throws if the key's manager is still open.
        /// </summary>
        public static ISerialManager GetSerialManager(CommConfig c)
        {
            // The key is never empty in practice: port defaults to "COM1" and the TCP key contains
            // ":".
            if(string.IsNullOrEmpty(c.key))
            {
                throw new ArgumentException("La configuración del puerto solicitada no es válida");
            }
            ISerialManager sm = ports[c.key] as ISerialManager;
            if (sm == null)
            {
                // El puerto no está en la cola, lo añadimos y abrimos

                sm = GetSerialManagerFromConfig(c);
                
                // Hashtable is not synchronized, so concurrent callers can race on this
                // check-then-add.
                ports.Add(c.key, sm);
            }
            else if (!sm.IsOpen)
            {
                // A closed manager is replaced, and the new one takes its place in the table.
                ReleaseSerialManager(c);
                sm = GetSerialManagerFromConfig(c);
                ports.Add(c.key, sm);
            }
            else
            {
                throw new SerialManagerException(string.Format("Port {0} is already in use", c.key));
            }

            return sm;
        }

        private static ISerialManager GetSerialManagerFromConfig(CommConfig commConfig )
        {
            if (commConfig.tcpPort != 0)
            {
                // TCP managers are built from the port number alone; ipAddress is not passed.
                return new TcpServerManager(commConfig.tcpPort);
            }
            else
            {
                return new SerialManager(commConfig);
            }
        }




        /// <summary>
        /// Elimina un puerto de la lista de puertos abiertos y lo cierra forzosamente
        /// si todavía no lo ha cerrado.
        /// </summary>
        /// <param name="c">Configuración del puerto a eliminar.</param>
        public static void ReleaseSerialManager(CommConfig c)
        {
            if (ports.ContainsKey(c.key))
            {
                (ports[c.key] as ISerialManager).ClosePort();
                
                ports.Remove(c.key);
            }
        }


        /// <summary>
        /// Closes every manager and empties the table, e.g. on shutdown.
        /// </summary>
        public static void ReleaseAllPorts()
        {
            foreach (var item in ports.Values)
            {
                (item as ISerialManager).ClosePort();
            }

            ports.Clear();
        }

        /// <summary>
        /// The sender is the factory's Type, since the event is static.
        /// </summary>
        public static void OnResetNeeded()
        {
            EventHandler<EventArgs> handler = ResetNeeded;
            if (handler != null)
            {
                handler(typeof(SerialManagerFactory), EventArgs.Empty);
            }
        }

    }
}
