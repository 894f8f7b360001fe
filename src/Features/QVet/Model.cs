/*
 * Holds an observable date range and status text for the QVet screen to bind to.
 */
using System;
using SelriVan.Infrastructure;

namespace SelriVan.Features.QVet
{

	public class Model
	{
	
		public Observable<DateTime> FechaDesde { get; set; }
		public Observable<DateTime> FechaHasta { get; set; }
        public Observable<String> Estado { get; set; }
		/// <summary>
		/// Constructor.
		/// </summary>
		public Model()
		{
		}
	}
}
