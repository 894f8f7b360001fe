/*
 * Parses HL7 text into typed segment objects and builds acknowledgement replies from the parsed
 * header. The constructor splits on carriage returns and reads MSH first, which sets the delimiter
 * definition that every later segment is built with. GetBaseAckMessage copies the incoming MSH,
 * rewrites some of its fields and pairs it with an MSA segment. GetMessageString turns segments
 * back into text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelriVan.Comm.Hl7
{
	public class Hl7
	{
		public static Hl7Message CreateMessageFrom(string message)
		{
			return new Hl7Message(message);
		}
	}

	public class Hl7Message
	{
		public Hl7_MSH_Segment msh;
		private string delimiterDefinition;

		public List<ISegment> segments = new List<ISegment>();

		public Hl7Message()
		{
		}

		public Hl7Message(string message)
		{
			// Line feeds are removed before splitting on CR. Segment types other than the eight
			// listed are ignored, and a line shorter than three characters makes Substring throw.
			var lines = message.Replace("\n", "").Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in lines)
			{
				if (item.Length == 0)
					continue;
				var typeSegment = item.Substring(0, 3);
				switch (typeSegment)
				{
					case "MSH":
						// The five characters after "MSH" (the field separator and the encoding
						// characters) set up the header. Later segments get delimiterDefinition,
						// so a segment that appears before MSH is built with null.
						msh = new Hl7_MSH_Segment(item.Substring(3, 5));
						msh.SetSegment(item);
						delimiterDefinition = item.Substring(3, 1) + msh.GetField(Hl7_MSH_Segment.Fields.FieldSeparator);
						segments.Add(msh);
						break;

					case "PID":
						var pidSegment = CreateSegment<Hl7_PID_Segment>();
						pidSegment.SetSegment(item);
						segments.Add(pidSegment);
						break;
					case "PV1":
						var pv1Segment = CreateSegment<Hl7_PV1_Segment>();
						pv1Segment.SetSegment(item);
						segments.Add(pv1Segment);
						break;
					case "OBR":
						var obrSegment = CreateSegment<Hl7_OBR_Segment>();
						obrSegment.SetSegment(item);
						segments.Add(obrSegment);
						break;
					case "OBX":
						var obxSegment = CreateSegment<Hl7_OBX_Segment>();
						obxSegment.SetSegment(item);
						segments.Add(obxSegment);
						break;
					case "ORC":
						var orcSegment = CreateSegment<Hl7_ORC_Segment>();
						orcSegment.SetSegment(item);
						segments.Add(orcSegment);
						break;
					case "QRD":
						var qrdSegment = CreateSegment<Hl7_QRD_Segment>();
						qrdSegment.SetSegment(item);
						segments.Add(qrdSegment);
						break;
					
					case "QRF":
						var qrfSegment = CreateSegment<Hl7_QRF_Segment>();
						qrfSegment.SetSegment(item);
						segments.Add(qrfSegment);
						break;

				}
			}
		}
		public T CreateSegment<T>() where T:ISegment
		{           
			// T must have a public constructor that takes one string; otherwise Activator throws
			// at run time.
			return (T)Activator.CreateInstance(typeof(T), new object[] { delimiterDefinition });
		}

		public void AddSegment(ISegment segment)
		{
			segments.Add(segment);
		}

		public List<ISegment> GetSegments(string segmenetType)
		{
			// Matches on the first three characters of each segment's text, so the type is given
			// as "OBX", "PID" and so on.
			return segments.FindAll(s => s.GetSegment().Substring(0, 3) == segmenetType);
		}


		public Hl7Message GetAckMessage(string errorCondition)
		{
			// Example: "ORU^R01" holds the component delimiter, so substring becomes "^R01" and
			// the reply type is "ACK^R01"; without a delimiter it is just "ACK".
			var inMessageType = msh.GetField(Hl7_MSH_Segment.Fields.MessageType);
			string substring = string.Empty;
			if (inMessageType.Contains(msh.componentDelimiter.ToString()))
				substring = inMessageType.Substring(inMessageType.IndexOf(msh.componentDelimiter));
			
			return GetBaseAckMessage("ACK" + 
				substring,
				"AA",
				null,
				null,
				errorCondition);
		}

		public Hl7Message GetAckMessage_NoSamplesFound()
		{
			return GetBaseAckMessage("ORR" +
				"^O02",
				"AR",
				null,
				null,
				null);
		} 
		
		public Hl7Message GetAckMessage_QueryResponse()
		{
			return GetBaseAckMessage("ORR" +
				"^O02",
				"AA",
				null,
				null,
				null);
		}

		/// <summary>
		/// Needs msh, so it only works on a message parsed from text that had an MSH line. The
		/// copied header gets blank sender fields, "LIS" as receiver and a local timestamp. The MSA
		/// carries the header's control id, and each optional MSA field is set only when it is not
		/// blank.
		/// </summary>
		public Hl7Message GetBaseAckMessage(string messageType, string msa_code, string msa_controlId, 
			string msa_text, string msa_error_condition)
		{
			var mshHeader = new Hl7_MSH_Segment(delimiterDefinition);
			mshHeader.SetSegment(msh.GetSegment());
			mshHeader.SetField(Hl7_MSH_Segment.Fields.SendingApplication, "");
			mshHeader.SetField(Hl7_MSH_Segment.Fields.SendingFacility, "");
			mshHeader.SetField(Hl7_MSH_Segment.Fields.ReceivingApplication, "LIS");
			mshHeader.SetField(Hl7_MSH_Segment.Fields.MessageType, messageType);
			mshHeader.SetField(Hl7_MSH_Segment.Fields.MessageDateTime, DateTime.Now.ToString("yyyyMMddHHmmss"));

			// Parsing the header text gives the reply its own msh and delimiterDefinition, so the
			// MSA that follows uses the same delimiters.
			var hl7AckMessage = new Hl7Message(mshHeader.GetSegment());

			var ack = new Hl7_MSA_Segment(delimiterDefinition, mshHeader.GetField(Hl7_MSH_Segment.Fields.MessageControlId));
			ack.SetField(Hl7_MSA_Segment.Fields.AckCode, msa_code);
			if (!String.IsNullOrWhiteSpace(msa_controlId))
			{
				ack.SetField(Hl7_MSA_Segment.Fields.MessageControlId, msa_controlId);
			}
			if (!String.IsNullOrWhiteSpace(msa_text))
			{
				ack.SetField(Hl7_MSA_Segment.Fields.TextMessage, msa_text);
			}
			if (!String.IsNullOrWhiteSpace(msa_error_condition))
			{
				ack.SetField(Hl7_MSA_Segment.Fields.ErrorCondition, msa_error_condition);
			}
			hl7AckMessage.AddSegment(ack);

			return hl7AckMessage;
		}

		public string GetMessageString()
		{
			// Segment texts are joined in list order with nothing added between them, so any
			// segment terminator must already be part of GetSegment's text.
			var sb = new StringBuilder();
			foreach (var t in this.segments)
			{
				sb.Append(t.GetSegment());
			}
			return sb.ToString();
		}
	}
}
