/*
 * Installs an Instrumento and looks up an Instrumento by its model id.
 */
using NHibernate;
using NHibernate.Linq;

namespace SelriVan.Model.Repositories
{
    public interface IInstrumentosRepository
    {
		void Install(Instrumento instrumento);
		
		Instrumento GetInstrumentoFromModel(int modelId);
    }
}
