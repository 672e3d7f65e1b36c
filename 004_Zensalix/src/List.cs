/*
 * Declares a two-parameter generic class that holds nothing and has only an empty constructor.
 */
using System.Collections.Generic;

namespace Zensalix
{
    internal class List<T1, T2>
    {
        public List()
        {
        }
    }
}
