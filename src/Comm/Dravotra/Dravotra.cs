/*
 * Defines two analyzer model classes that share Ms4Base and differ only in their model id and name
 * attributes, the code translation table they build, and the embedded picture they return. Each
 * BuildInitialTestTable builds a new list that pairs a test code as the instrument sends it with
 * the system's own code, and ties every pair to the inherited instrumento field. Most pairs keep
 * the same code on both sides; the few renamings are where mistakes are most likely. Nothing here
 * stores or looks up the list; these overrides only build and return it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using SelriVan.Comm.Astm;
using SelriVan.Model;
using NHibernate;
using NHibernate.Criterion;
using System.Reflection;

namespace SelriVan.Comm.Dravotra
{
    #region Actual Equipment Classes

    /// <summary>
    /// Model id 31 and the name MS4s tag this subclass; Ms4e below uses 32, so the two stay
    /// distinguishable while sharing the same base class.
    /// </summary>
    [ModelId(31)]
    [ModelNameAttributte("MS4s")]
    public class Ms4s : Ms4Base
    {
        /// <summary>
        /// The instrument goes straight to the base constructor; BuildInitialTestTable later reads
        /// the inherited instrumento field rather than a field of its own.
        /// </summary>
        public Ms4s(Instrumento instrumento)
            : base(instrumento)
        {
        }

        /// <summary>
        /// Creates the model with no instrument passed, so any instrument-dependent state is left
        /// to the base parameterless constructor.
        /// </summary>
        public Ms4s()
            : base()
        {
        }

        #region BuildInitialTestTable

        /// <summary>
        /// Returns a new list of 17 pairs on each call, instrument code first and system code
        /// second; for example HTO is stored as HCT and PCT as PTC, while most codes map to
        /// themselves.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            //Definir las tablas de traslado entre Tecnicas del Instrumento y CodigoInterno del Sistema.
            List<InstrumentoTecnica> retorno = new List<InstrumentoTecnica>();
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "WBC", CodigoTecnicaSelriVan = "WBC" });
            // LIN is stored under LY%; MON, EOS, BAS and NEU likewise gain a % suffix on the
            // system side.
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LIN", CodigoTecnicaSelriVan = "LY%" });
            // Maps MON to MON%, whereas Ms4e maps the same instrument code to MO%, so edits to one
            // table should not be copied blindly to the other.
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MON", CodigoTecnicaSelriVan = "MON%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "EOS", CodigoTecnicaSelriVan = "EOS%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BAS", CodigoTecnicaSelriVan = "BAS%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "NEU", CodigoTecnicaSelriVan = "NEU%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "RBC", CodigoTecnicaSelriVan = "RBC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HGB", CodigoTecnicaSelriVan = "HGB" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HTO", CodigoTecnicaSelriVan = "HCT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCV", CodigoTecnicaSelriVan = "MCV" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCH", CodigoTecnicaSelriVan = "MCH" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCHC", CodigoTecnicaSelriVan = "MCHC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "RDW", CodigoTecnicaSelriVan = "RDW" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PLT", CodigoTecnicaSelriVan = "PLT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PCT", CodigoTecnicaSelriVan = "PTC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "VPM", CodigoTecnicaSelriVan = "VPM" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PDW", CodigoTecnicaSelriVan = "PDW" });
            return retorno;
        }

        #endregion

        /// <summary>
        /// Loads the picture embedded in this assembly; the name must match the resource's full
        /// manifest name exactly, otherwise GetManifestResourceStream returns null, and the caller
        /// is responsible for disposing the stream it gets.
        /// </summary>
        public override Stream GetImageStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Dravotra.ms4s.png");
        }
    }

    /// <summary>
    /// Model id 32 with the name MS4e; it shares Ms4Base with Ms4s and differs only in its test
    /// table and picture.
    /// </summary>
    [ModelId(32)]
    [ModelNameAttributte("MS4e")]
    public class Ms4e : Ms4Base
    {
        /// <summary>
        /// Passes the instrument to the base constructor, as Ms4s does.
        /// </summary>
        public Ms4e(Instrumento instrumento)
            : base(instrumento)
        {
        }

        public Ms4e()
            : base()
        {
        }

        #region BuildInitialTestTable

        /// <summary>
        /// New list of 15 pairs: compared with Ms4s it has no EOS or NEU entries, maps MON to MO%
        /// instead of MON%, and lists BAS last; the other pairs are the same.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            //Definir las tablas de traslado entre Tecnicas del Instrumento y CodigoInterno del Sistema.
            List<InstrumentoTecnica> retorno = new List<InstrumentoTecnica>();
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "WBC", CodigoTecnicaSelriVan = "WBC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LIN", CodigoTecnicaSelriVan = "LY%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MON", CodigoTecnicaSelriVan = "MO%" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "RBC", CodigoTecnicaSelriVan = "RBC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HGB", CodigoTecnicaSelriVan = "HGB" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HTO", CodigoTecnicaSelriVan = "HCT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCV", CodigoTecnicaSelriVan = "MCV" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCH", CodigoTecnicaSelriVan = "MCH" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCHC", CodigoTecnicaSelriVan = "MCHC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "RDW", CodigoTecnicaSelriVan = "RDW" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PLT", CodigoTecnicaSelriVan = "PLT" });
            // Instrument PCT becomes system PTC here too, and HTO becomes HCT above, exactly as in
            // Ms4s; lookups must use these spellings.
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PCT", CodigoTecnicaSelriVan = "PTC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "VPM", CodigoTecnicaSelriVan = "VPM" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PDW", CodigoTecnicaSelriVan = "PDW" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BAS", CodigoTecnicaSelriVan = "BAS%" });
            return retorno;
        }

        #endregion

        public override Stream GetImageStream()
        {
            // Same lookup as Ms4s but for the ms4e picture; a null result means no resource with
            // this exact name is embedded.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Dravotra.ms4e.png");
        }
    }

    #endregion
}
