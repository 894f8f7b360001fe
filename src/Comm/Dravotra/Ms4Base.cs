/*
 * Base for a receive-only analyser whose results arrive as STX…ETX frames, possibly several in one
 * message and possibly with stray characters before an STX. MensajeRecibido passes the message to
 * ExtractAndProcessMessages, which splits it into frames, cleans the start of each one and checks
 * it. Each valid frame goes to ProcessMessage, which parses it into work items and transfers them.
 * ParseMessageInTrabajos reads fixed line positions, and a subclass can override ProcessMessage or
 * CheckMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Dravotra
{
	public class Ms4Base : InstrumentBase
	{
		protected readonly Instrumento instrumento;
		/// <summary>
		/// Chains to the parameterless constructor so ETX is set as the frame terminator in both
		/// cases.
		/// </summary>
		public Ms4Base(Instrumento instrumento) : this()
		{
			this.instrumento = instrumento;
		}

		public Ms4Base()
		{		
			FIN_DE_TRAMA = ETX.ToString();
		}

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

		private StringBuilder receiveBuffer;

		protected override void MensajeRecibido(string message)
		{
			this.ExtractAndProcessMessages(message);
		}

		/// <summary>
		/// Example: "xx&lt;STX&gt;A&lt;ETX&gt;&lt;STX&gt;B&lt;ETX&gt;" splits into "xx&lt;STX&gt;A"
		/// and "&lt;STX&gt;B"; the first is cut to "&lt;STX&gt;A", and both are processed as "A"
		/// and "B". Split removes empty entries, so index 0 always exists.
		/// </summary>
		protected void ExtractAndProcessMessages(string fullMessage)
		{
			string[] multipleMessages = fullMessage.Split(new[] { ETX }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < multipleMessages.Length; i++)
			{
				if (multipleMessages[i][0]!=STX)
				{
					multipleMessages[i] = CleanStartMessage(multipleMessages[i]);
				}
				// Split consumed the ETX, so it is appended back; CheckMessage then returns null
				// unless the text starts with STX and ends with ETX, and otherwise strips both.
				var singleMessage = CheckMessage(multipleMessages[i] + ETX);
				if (singleMessage == null)
				{
					OnLogMessage(
						"Message received not recongnized se descarta:\n " + fullMessage);
					// Returning stops processing of every later frame in this message; earlier
					// frames have already been transferred.
					return;

				}
				ProcessMessage(singleMessage);
			}			
		}

		private string CleanStartMessage(string message)
		{
            // An index of -1 (no STX) or 0 (already first) leaves the text as it is; otherwise
            // everything before the first STX is dropped.
            int index = message.IndexOf(STX);
		    if (index <= 0)
		    {
		        return message;
		    }
            return message.Substring(index);
		}

		private string CleanMessageReceived(string message)
		{
			string cleanMessage = message;
			int pos = 0;
			int endPos = cleanMessage.IndexOf(ETX, pos);
			
			while (pos >= 0 && endPos > 0)
			{
				endPos = cleanMessage.IndexOf(ETX, pos);
				if (endPos > 0 && endPos < cleanMessage.Length)
				{
					int noiseCharPos = 0;
					for (int i = endPos + 1; i < cleanMessage.Length; i++)
					{
						if (cleanMessage[i] == STX)
							// Se ha encontrado el comienzo de la siguiente trama
						{
							break;
						}
						noiseCharPos++;
					}
					if (noiseCharPos > 0)
						// Se han encontrado caracteres erroneos recibidos por el puerto serie
					{
						cleanMessage = cleanMessage.Remove(endPos + 1, noiseCharPos);
					}
					pos = endPos + 1;
				}
			}
			return cleanMessage;
		}

		protected virtual void ProcessMessage(string message)
		{
			var trabajos = ParseMessageInTrabajos(message);
				ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
			
		}
		protected virtual string PreProcessMessage(string message)
		{
			return message;
		}

		protected List<Trabajo> ParseMessageInTrabajos(string message)
		{
			// Empty entries are kept, so each index is a fixed position: 0 sequence, 2 bank, 3
			// species, 9 sample, 10 patient, and results start at 12; fewer than eleven lines
			// throws.
			string[] lineasMesagge = message.Split('\r');
			List<Trabajo> trabajos = new List<Trabajo>();
			string muestra = lineasMesagge[9].Trim();
		    string paciente = lineasMesagge[10].Trim();
			string banco = lineasMesagge[2].Trim();
			string especie = lineasMesagge[3].Trim();
			string secuencia = lineasMesagge[0].Trim();
			OnLogMessage(string.Format("Recibidos resultados muestra {0}, secuencia {1}, banco {2}",muestra, secuencia, banco));
			for (int i = 12; i < lineasMesagge.Length ; i++)
			{
				if (lineasMesagge[i].StartsWith(" "))
					continue;
				if (lineasMesagge[i].StartsWith("Err"))
					continue;
				Trabajo trabajo = new Trabajo();
				trabajo.Muestra = BuildNumeroMuestra(muestra);
				// Lines shorter than 13 characters are dropped. Example: for "ALT.  45.0  U/L",
				// the first four characters "ALT." become "ALT", and characters 5 to 11 give "
				// 45.0  ", which is kept untrimmed.
				if (lineasMesagge[i].Length >= 13)
				{
                    string parameter = lineasMesagge[i].Substring(0, 4).Replace(".", "").ToUpper().Trim();
					trabajo.TecnicaId = instrumentInstance.GetPruebaSelriVan(parameter);
					trabajo.Resultado = lineasMesagge[i].Substring(5, 7);
                    if (!String.IsNullOrWhiteSpace(especie))
						trabajo.Estado = String.Format(" ESPECIE: <{0}>", especie);
                    // When the species is blank, Estado is still null here, and adding a string to
                    // null yields just the patient text.
                    if (!String.IsNullOrWhiteSpace(paciente))
						trabajo.Estado += String.Format(" PACIENTE: <{0}>", paciente);
					trabajos.Add(trabajo);
				}
			}
			return trabajos;
		}

		protected virtual string CheckMessage(string message)
		{
			if (message[0] != STX || message[message.Length - 1] != ETX)
			{
				return null;
			}
			return message.Substring(1, message.Length - 2);
		}
	}
}
