/*
 * Describes the OptimaII urine analyser as a Uriscan instrument by supplying its embedded picture
 * and the starting table that maps the instrument's test codes to SelriVan test codes. Receiving
 * and parsing of results come unchanged from UriscanBase, which reads a three-character code from
 * each result line and resolves it to a SelriVan test.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Uriscan
{
    /// <summary>
    /// The ModelId and ModelName attributes tag this class with a model number and a display name.
    /// </summary>
    [ModelId(9)]
    [ModelNameAttributte("OptimaII")]
    public class Optima : UriscanBase
    {
        private readonly Instrumento instrumento;

        /// <summary>
        /// The parameterless constructor leaves instrumento null, so every row that
        /// BuildInitialTestTable builds then has a null Instrumento.
        /// </summary>
        public Optima()
        {
        }

        public Optima(Instrumento instrumet)
        {
            this.instrumento = instrumet;
        }

         /// <summary>
         /// Reads the picture from the assembly's embedded resources by its full resource name.
         /// GetManifestResourceStream returns null when no resource has that name, and the caller
         /// owns the returned stream and must dispose it.
         /// </summary>
         public override Stream GetImageStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Uriscan.optima2.png");
        }

        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            // The table has fourteen rows, one per test. Each instrument code must be exactly the
            // three characters that UriscanBase takes from the start of a result line, which is
            // why "p.H" and "S.G" keep their dots. KET, S.G, VTC, COL, CLA and TUR use the same
            // code on both sides, while the others map to a different code, as BLD to OSAN and GLU
            // to OGLU.
            var retVal = new List<InstrumentoTecnica>
                             {
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "BLD", CodigoTecnicaSelriVan = "OSAN"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "BIL", CodigoTecnicaSelriVan = "OBIL"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "URO", CodigoTecnicaSelriVan = "OURO"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "KET", CodigoTecnicaSelriVan = "KET"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "PRO", CodigoTecnicaSelriVan = "OPRT"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "GLU", CodigoTecnicaSelriVan = "OGLU"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "p.H", CodigoTecnicaSelriVan = "OPH"},
                                 new InstrumentoTecnica()
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "S.G", CodigoTecnicaSelriVan = "S.G"},                                 
								 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "LEU", CodigoTecnicaSelriVan = "OLEU"}, 
                                 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "VTC", CodigoTecnicaSelriVan = "VTC"}, 
                                 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "COL", CodigoTecnicaSelriVan = "COL"}, 
                                 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "CLA", CodigoTecnicaSelriVan = "CLA"}, 
                                 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "NIT", CodigoTecnicaSelriVan = "ONIT"}, 
                                 new InstrumentoTecnica() 
                                     {Instrumento = instrumento, CodigoTecnicaInstrumento = "TUR", CodigoTecnicaSelriVan = "TUR"}, 
                                 

                             };
            return retVal;
        }
    }
}
