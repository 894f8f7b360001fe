/*
 * Event data carrying one changed object, read back through Item; the Resultados presenter handles
 * it when a value in the view changes.
 */
using System;

namespace SelriVan.Features.Resultados
{

    public class EntityValueChangedArgs : EventArgs
    {
        private readonly object item;

        public object Item
        {
            get { return item; }
        }

        public EntityValueChangedArgs(object item)
        {
            this.item = item;
        }
    }
}
