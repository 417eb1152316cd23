/*
 * Keeps a back-and-forward history of map extents as a list with a cursor, much like page history
 * in a browser. AddExtent stores the first extent as the full extent. It appends each later extent
 * after cutting off any entries ahead of the cursor, and skips one that matches the current entry
 * within a margin. GetPrevious and GetNext move the cursor and return new envelopes built from the
 * stored values, and Reset empties everything. The two availability flags change only in these
 * methods, and each change is announced through the CanZoomPrevious or CanZoomNext event.
 */
namespace NavAddin {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Esri.ArcGISRuntime.Geometry;
    using Extensibility;


    public class HistoryHelper
    {
        /// <summary>
        /// Visited extents in order; entries after _iCurrentExtentIndex are the ones GetNext can
        /// return to.
        /// </summary>
        private List<Envelope> _ExtentHistory = new List<Envelope>();
        /// <summary>
        /// Cursor into _ExtentHistory; -1 means nothing has been added yet, which is how AddExtent
        /// detects the first extent.
        /// </summary>
        private int _iCurrentExtentIndex = -1;
        private bool _bCanZoomPrevious = false;
        private bool _bCanZoomNext = false;

        /// <summary>
        /// Set only by the first AddExtent after construction or Reset, and read by GetFull.
        /// </summary>
        private Envelope _envFullExtent;

        public event EventHandler<NotifyCanExecuteArgs> CanZoomPrevious;
        public event EventHandler<NotifyCanExecuteArgs> CanZoomNext;

        /// <summary>
        /// Add an Envelope to the extent history.
        /// </summary>
        /// <param name="envNew"></param>
        public bool AddExtent(Envelope envNew, double dMargin)
        {
            if (envNew == null) return false;
            // The first extent becomes the only history entry and the full extent; Previous stays
            // unavailable because nothing comes before it.
            if (_iCurrentExtentIndex == -1)
            {
                // First extent
                _ExtentHistory.Add(envNew);
                _iCurrentExtentIndex = 0;
                _envFullExtent = envNew;
                UserSettingsHelper.SetInitialView();
                return true;
            }
            // The new extent is compared with the entry under the cursor, not the last in the
            // list. With five entries and the cursor at 2, a distinct extent moves the cursor to
            // 3, removes entries 3 and 4, then appends, leaving four entries with the cursor on
            // the new one.
            Envelope envLast = _ExtentHistory[_iCurrentExtentIndex];
            // Ignore envelope as too close to last one 
            if (HistoryHelper.Equals(envLast, envNew, dMargin)) return false;
            // Point at new extent
            _iCurrentExtentIndex++;
            // Lop off discarded end of list
            if (_ExtentHistory.Count - _iCurrentExtentIndex > 0)
                _ExtentHistory.RemoveRange(_iCurrentExtentIndex,
                    _ExtentHistory.Count - _iCurrentExtentIndex);
            // CanZoomNext always false after new add
            if (_bCanZoomNext)
            {
                _bCanZoomNext = false;
                RaiseCanZoomNext();
            }

            // Make a copy of the new envelope before adding (for some reason, GetEnvelope passes
            // the same envelope each time, so the AddEnvelop to the history list fails comparo test)
            Envelope envRaw = envNew;
            envNew = new Envelope(envRaw.XMin, envRaw.YMin, envRaw.XMax, envRaw.YMax, envRaw.SpatialReference);
            _ExtentHistory.Add(envNew);
            // CanPrevious true after a prev envelope has been added 
            if (!_bCanZoomPrevious)
            {
                _bCanZoomPrevious = true;
                RaiseCanZoomPrevious();
            }
            return true;
        }

        /// <summary>
        /// Returns null at index 0. Stepping back always makes Next available, and landing on index
        /// 0 turns Previous off.
        /// </summary>
        public Envelope GetPrevious()
        {
            if (!_bCanZoomPrevious) return null;
            if (_iCurrentExtentIndex == 0) return null;
            _iCurrentExtentIndex--;
            if (!_bCanZoomNext)
            {
                _bCanZoomNext = true;
                RaiseCanZoomNext();
            }
            if (_iCurrentExtentIndex == 0)
            {
                if (_bCanZoomPrevious)
                {
                    _bCanZoomPrevious = false;
                    RaiseCanZoomPrevious();
                }
            }
            // A new Envelope is built from the stored values instead of handing out the stored
            // instance.
            Envelope envRaw = _ExtentHistory[_iCurrentExtentIndex];
            Envelope env = new Envelope(envRaw.XMin, envRaw.YMin, envRaw.XMax, envRaw.YMax, envRaw.SpatialReference);
            return env;
        }
        /// <summary>
        /// Mirror of GetPrevious: steps forward, turns Previous on, turns Next off on reaching the
        /// last entry, and returns null when already there.
        /// </summary>
        public Envelope GetNext()
        {
            if (!_bCanZoomNext) return null;
            if (_iCurrentExtentIndex == _ExtentHistory.Count - 1) return null;
            _iCurrentExtentIndex++;
            if (!_bCanZoomPrevious)
            {
                _bCanZoomPrevious = true;
                RaiseCanZoomPrevious();
            }
            if (_iCurrentExtentIndex == _ExtentHistory.Count - 1)
            {
                if (_bCanZoomNext)
                {
                    _bCanZoomNext = false;
                    RaiseCanZoomNext();
                }
            }
            Envelope envRaw = _ExtentHistory[_iCurrentExtentIndex];
            Envelope env = new Envelope(envRaw.XMin, envRaw.YMin, envRaw.XMax, envRaw.YMax, envRaw.SpatialReference);
            return env;
        }

        public Envelope GetFull()
        {
            Envelope envRaw = _envFullExtent;
            if (envRaw == null) return null;
            Envelope env = new Envelope(envRaw.XMin, envRaw.YMin, envRaw.XMax, envRaw.YMax, envRaw.SpatialReference);
            return env;
        }

        /// <summary>
        /// Both events are raised even if the flags were already false, so listeners are always
        /// told to disable.
        /// </summary>
        public void Reset()
        {
            _ExtentHistory.Clear();
            _iCurrentExtentIndex = -1;
            _envFullExtent = null;
            _bCanZoomPrevious = false;
            RaiseCanZoomPrevious();
            _bCanZoomNext = false;
            RaiseCanZoomNext();
        }

        /// <summary>
        /// Compares each coordinate with an absolute tolerance: with dMargin 1, XMin values 100 and
        /// 100.5 count as equal, but 100 and 101.5 do not. Spatial references are compared only
        /// when both envelopes have one, so an envelope without one can match any other.
        /// </summary>
        public static bool Equals(Envelope env1, Envelope env2, double dMargin)
        {
            // equals method incorrect because saved extent has no spatialreference (compared envelopes may be different
            // classes (from designstore and bookmarks) and therefore may also have different spatial references
            if (env1.SpatialReference != null && env2.SpatialReference != null)
            {
                if (!env1.SpatialReference.IsEqual(env2.SpatialReference)) return false;
            }
            double[] mbrvalues1 = { env1.XMin, env1.YMin, env1.XMax, env1.YMax };
            double[] mbrvalues2 = { env2.XMin, env2.YMin, env2.XMax, env2.YMax };
            for (int i = 0; i < 4; i++)
            {
                double dBase = mbrvalues1[i];
                double dComp = mbrvalues2[i];
                if (Math.Abs(dComp - dBase) > dMargin) return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing without subscribers; otherwise sends the current flag value as CanExecute.
        /// </summary>
        private void RaiseCanZoomPrevious()
        {
            if (CanZoomPrevious == null) return;
            NotifyCanExecuteArgs e = new NotifyCanExecuteArgs();
            e.CanExecute = _bCanZoomPrevious;
            CanZoomPrevious(this, e);
        }
        private void RaiseCanZoomNext()
        {
            if (CanZoomNext == null) return;
            NotifyCanExecuteArgs e = new NotifyCanExecuteArgs();
            e.CanExecute = _bCanZoomNext;
            CanZoomNext(this, e);
        }
    }
}
