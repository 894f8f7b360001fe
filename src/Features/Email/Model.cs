/*
 * Carries the fields of an outgoing email for one sample: recipients, subject, body, report
 * choice, the sample itself and whether sending is enabled.
 */
using System.Collections.Generic;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.Email
{

	public class Model
	{
	
		public string To { get; set; }

		public string CC { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }

        public string SelectedReportId { get; set; }

        public List<Report> ReportTemplates { get; set; }

        public Muestra Sample { get; set; }

        public bool SendEnable { get; set; }

		public Model()
		{
		}
	}
}
