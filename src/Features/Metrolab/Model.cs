/*
 * Holds the observable date range and sample-number text that the Metrolab screen binds to.
 */
using System;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.Metrolab
{
	public class Model
	{
	
		public Observable<DateTime> FechaDesde { get; set; }
		public Observable<DateTime> FechaHasta { get; set; }
        public Observable<String> NumerosMuestra { get; set; }
		/// <summary>
		/// Constructor.
		/// </summary>
		public Model()
		{
		}
	}
}
