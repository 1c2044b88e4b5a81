/*
 * The constructor is private, so U is the only instance of Unit.
 */
using UnityEngine;

namespace TaldaRio
{
    public class Unit
    {
        public static readonly Unit U = new Unit();

        private Unit()
        {        
        }
    }
}
