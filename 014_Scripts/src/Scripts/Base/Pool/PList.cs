/*
 * A List handed out by the pool's Take methods, since its constructor is internal; Dispose passes
 * it to ListPoolHelper.Release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel
{
    public class PList<T> : List<T>, IPListDisposable, IDisposable
    {
        internal PList() { }

        public void Dispose()
        {
            ListPoolHelper.Release(this);
        }
    }
}
