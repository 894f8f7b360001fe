/*
 * Applies a linear correction to one test's results across the samples in a date range. A caller
 * sets Tecnica, Desde and Hasta, builds the formula with GetCorrectionFormula, and then calls
 * Execute. Execute loads the matching samples with their results, rewrites each value as value × a
 * + b, saves and flushes through the single session opened in the constructor, and publishes an
 * update event for each sample. GetAffectedResultsCount runs the same query without changing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using SelriVan.Model.Repositories;
using NHibernate.Criterion;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Properties;

namespace SelriVan.Model.Services
{
    public class FactorCorreccionService : IFactorCorreccionService
    {
        private string tecnica;
        private string solicitudesText;
        private DateTime desde;
        private DateTime hasta;
        private readonly ISession _session;
        private readonly ITecnicasRepository reposT;
        private readonly IMuestrasRepository reposM;
        /// <summary>
        /// Only GetCorrectionFormula sets this. Execute reads it, so that call must come first
        /// whenever a matching sample has a value.
        /// </summary>
        private CorrectionFormula formula;
        public string Tecnica
        {
            get { return tecnica; }
            set { tecnica = value; }
        }
        public DateTime Desde
        {
            get { return desde; }
            set { desde = value; }
        }
        public DateTime Hasta
        {
            get { return hasta; }
            set { hasta = value; }
        }
        public string SolicitudesText
        {
            get { return solicitudesText; }
            set { solicitudesText = value; }
        }
        public FactorCorreccionService(IRALVetSessionFactory sessionFactory, ITecnicasRepository reposT, IMuestrasRepository reposM) 
        {
            // A single session lasts for the service's lifetime and is shared by the query, the
            // saves and the flush.
            _session = sessionFactory.Create();
            this.reposT = reposT;
            this.reposM = reposM;
        }
        public void Execute()
        {
            if (!Validate()) return;
            var muestrasToCorrect = GetResultadosToCorrect();
            foreach (var m in muestrasToCorrect)
            {
                // Every loaded sample joined a result with this code, so First finds one. A result
                // without a numeric value keeps its text, but its sample is still saved.
                var resultado = m.Resultados.First(x => x.Prueba.Codigo == Tecnica);
                if (resultado.Valor.HasValue)
                {
                    // For 10 % and +2 the formula is a = 1.1 and b = 2, so 50 becomes 57.0.
                    var valorCorregido = formula.Calculate(resultado.Valor.Value);
                    resultado.ValorString = valorCorregido.ToString();
                }
                _session.Save(m);
            }
            _session.Flush();
            // Events are published only after the flush has written all samples, one event per
            // sample.
            foreach (var m in muestrasToCorrect)
            {
                EventPublisher.Publish<MuestraUpdated>(new MuestraUpdated() { Id = m.MuestraId, Action = UpdateAction.Updated, Fecha = m.Fecha });
            }
        }



        private bool Validate()
        {
            if (string.IsNullOrWhiteSpace(Tecnica)) return false;
            return true;
        }

        private IList<Muestra> GetResultadosToCorrect()
        {
            IList<Muestra> ListaMuestrasToCorrect = new List<Muestra>();
            if (string.IsNullOrWhiteSpace(Tecnica)) return ListaMuestrasToCorrect;
            // Unless both dates are set, nothing is corrected or counted.
            if (ValidDates())
            {
                // The upper bound is midnight after Hasta, so the whole last day is included. For
                // Desde 3 Mar and Hasta 5 Mar the range is 3 Mar 00:00 to 6 Mar 00:00, the latter left out.
                ListaMuestrasToCorrect = GetResultadosCorreccion(Tecnica, desde.Date, hasta.Date.AddDays(1));
            }
            return ListaMuestrasToCorrect;
        }
        public IList<Muestra> GetResultadosCorreccion(string tecnica, DateTime desde, DateTime hasta)
        {
            // A sample is kept when its Fecha lies in [desde, hasta) and at least one of its
            // results has the given test code. Its results are fetched with it.
            using (ITransaction t = _session.BeginTransaction())
            {
                // Consulta jerarquica teniendo en el where la prueba (resultado)
                IList<Muestra> resultados = _session.CreateCriteria<Muestra>()
                    .CreateAlias("Resultados", "r", NHibernate.SqlCommand.JoinType.InnerJoin)
                    .Add(Restrictions.Ge("Fecha", desde)).Add(Restrictions.Lt("Fecha", hasta))
                    .Add(Restrictions.Eq("r.Prueba.Codigo", tecnica))
                    .SetFetchMode("Resultados", FetchMode.Eager)
                    .List<Muestra>();

                t.Commit();

                return resultados;
            }
        }

        /// <summary>
        /// Returns how many samples the same query finds, after the same checks that Execute makes.
        /// </summary>
        public int GetAffectedResultsCount()
        {
            return GetResultadosToCorrect().Count;
        }

        private bool ValidSolicitudesText()
        {
            return !string.IsNullOrWhiteSpace(SolicitudesText);
        }

        private bool ValidDates()
        {
            return Desde != DateTime.MinValue && Hasta != DateTime.MinValue;
        }

        private string FiltroAplicadoText()
        {
            if (ValidDates())
                return string.Format("{0:d}-{1:d}", Desde.Date, Hasta.Date);
            return SolicitudesText;
        }

        public CorrectionFormula GetCorrectionFormula(decimal percentValue, decimal absoluteValue)
        {
            formula = new CorrectionFormula();

            // The percentage becomes a multiplier: 10 gives 1.10 and -5 gives 0.95.
            decimal relativeValue = decimal.One + percentValue / 100;
            formula.a = relativeValue;

            formula.b = absoluteValue;

            return formula;
        }
    }

    /// <summary>
    /// Linear map value × a + b. The defaults a = 1 and b = 0 leave values unchanged.
    /// </summary>
    public class CorrectionFormula
    {
        public decimal a = decimal.One;
        public decimal b;

        public decimal Calculate(decimal value)
        {
            return value * a + b;
        }

        public override string ToString()
        {
            // The text comes from a resource format string, filled with a and then b.
            return string.Format(Resources.CorrectionFactor_Formula, a, b);
        }
    }
}
