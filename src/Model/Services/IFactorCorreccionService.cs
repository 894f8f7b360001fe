/*
 * Holds settable Tecnica, Desde and Hasta values and offers Execute. It also counts affected
 * results and builds a CorrectionFormula from a percent value and an absolute value.
 */
using System;

namespace SelriVan.Model.Services
{
    public interface IFactorCorreccionService
    {
        string Tecnica { get; set; }

        DateTime Desde { get; set; }
        DateTime Hasta { get; set; }

        void Execute();
        int GetAffectedResultsCount();
        CorrectionFormula GetCorrectionFormula(decimal percentValue, decimal absoluteValue);
    }
}
