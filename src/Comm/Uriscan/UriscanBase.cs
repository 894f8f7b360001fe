/*
 * Parses result reports from Uriscan urine analysers and hands them on as work results.
 * CheckMessage first splits the incoming text into STX…ETX frames. Each frame is then broken into
 * lines: the sample id is read from the second line, and every line from the fifth on is read as a
 * test code followed by a result. Text results are normalised through a shared keyword table,
 * other results are cut down to their first number, and each frame's results are transferred
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Uriscan
{
    public class UriscanBase : InstrumentBase
    {
        public UriscanBase()
        {
            FIN_DE_TRAMA = ETX.ToString();
            // The keyword table is static and shared by all instances, so only the first
            // constructor that finds it empty fills it, and later instances reuse it.
            if (conversiones.Count == 0)
            {
                conversiones.Add("neg", "NEGATIVO");
                conversiones.Add("pos", "POSITIVO");
                conversiones.Add("norm", "NORMAL");
            }
        }

        static Dictionary<string, string> conversiones = new Dictionary<string, string>();

        public override bool SupportsSendingData
        {
            get { return false; }
        }

        public override bool SupportsReceivingData
        {
            get { return true; }
        }

        public override bool AllowEditNumeroMuestra
        {
            get { return false; }
        }

   

        protected override void MensajeRecibido(string mensaje)
        {
            var mensajes=CheckMessage(mensaje);
            if (mensajes == null || mensajes.Count == 0)
            {
                OnLogMessage("Message received not recongnized:\n "+mensaje);
                return;
            }

            var trabajos = new List<Trabajo>();
            for (var i = 0; i<mensajes.Count; i++)
            {
               // The list is replaced for each frame, so every frame is transferred in its own
               // call rather than being collected into one batch.
               trabajos = ParseMessageInTrabajos(mensajes[i]);
               ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
            }
        }

        private List<Trabajo> ParseMessageInTrabajos(string message)
        {
            var trabajos = new List<Trabajo>();

            var split = message.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            
            // split[1] is the second non-empty line, and the sample id is everything from its 13th
            // character on, trimmed. A frame with fewer than two lines, or a second line shorter
            // than 12 characters, makes this throw.
            var muestraId = split[1].Substring(12).Trim(); //ULTIMOS CARACTERES PARA LA CABECERA;

            for (var i = 4; i < split.Length; i++)
            {
                if (split[i].Length < 4) // SUPONDREMOS QUE EL CODIGO DE TEST TIENE UNA LONGITUD DE 3
                    continue;
                var codigo = split[i].Substring(0, 3);
                
                var pruebaSelrivan = instrumentInstance.GetPruebaSelriVan(codigo);
                if (pruebaSelrivan.Length == 0)
                {
                    OnLogMessage(string.Format("No se ha encontrado equivalencia para la técnica {0}", codigo));
                    continue;
                }
                var resultado = split[i].Substring(4);
                var originalString = (string)resultado.Clone();
                resultado = GetConversion(resultado);
                // An unchanged string means that no keyword matched, and only then is the first
                // number extracted, with text that holds no digits kept as it is. So " 100 mg/dL"
                // becomes "100".
                if (resultado.Equals(originalString))
                {
                    var part = GetNumericPart(resultado);
                    resultado = part.Length > 0 ? part : resultado;
                }

                var trabajo = new Trabajo
                  {
                      TecnicaId = pruebaSelrivan,
                      InstrumentoId = instrumentoId,
                      Muestra = BuildNumeroMuestra(muestraId),
                      Estado = "Resultado recibido",
                      FechaActualizacion = DateTime.Now,
                      Resultado = resultado,
                  };
                trabajos.Add(trabajo);
            }
            return trabajos;
        }

        private string GetConversion(string resultado)
        {
            // The first keyword found anywhere inside the result wins, matched case-sensitively,
            // so "neg" gives NEGATIVO, and with no match the input is returned unchanged.
            var retVal = conversiones
                .Where(conversion => resultado.IndexOf(conversion.Key) >= 0)
                .Select(conversion => conversion.Value)
                .FirstOrDefault();
            return retVal!=null?retVal:resultado;
        }

        protected List<string> CheckMessage(string message)
        {
            var lista = new List<string>();
            // The whole text must begin with STX and end with ETX, otherwise null is returned and
            // the caller logs the text as unrecognised. An empty string makes message[0] throw.
            if (message[0] != STX || message[message.Length - 1] != ETX) return null;

            int i = 0;
            int y = 0;
            i = message.IndexOf(STX, i, message.Length);
            while (i >= 0)
            {
                y = message.IndexOf(ETX, i, message.Length - i);
                // Each chunk starts just after its STX and runs up to and including the next ETX.
                // Because the text ends in ETX, every STX has an ETX somewhere after it.
                lista.Add(message.Substring(i+1, y-i));    
                i = message.IndexOf(STX, i+1, message.Length-i-1);
            }
            
            return lista;
        }

        public static string GetNumericPart(string input)
        {
            // The pattern matches digits with an optional separator and more digits, or a
            // separator followed by digits, so "1.020" and ",5" both match in full. The character
            // class also accepts '|' as a separator.
            var re = @"(\d+[\.|\,]?\d*|[\.|\,]\d+)";
            var matches = Regex.Matches(input, re);
            if (matches.Count < 1) return string.Empty;
            return matches[0].Value;
        }
    }
}
