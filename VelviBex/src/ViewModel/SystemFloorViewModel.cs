/*
 * Places the elements of a system floor on a fixed grid instead of letting the user drop or select
 * them. Each protocol gets a row, in the order the protocol is first met, and each further element
 * of that protocol takes the next column, 250 units apart after a 50-unit margin, scaled by
 * DTP.Scale. Refresh resets the static row/column dictionary and re-places every element on this
 * floor in object id order, shifts attached description labels by the same offset and requests
 * redraws. AddGateway uses the same dictionary, so the position it gives depends on what was
 * counted before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELLERO.Model;
using System.Windows;


namespace VelviBex.ViewModel
{
    public class SystemFloorViewModel : FloorViewModel
    {
        /// <summary>
        /// Grid step in unscaled units, used for both rows and columns.
        /// </summary>
        const int gwSize = 250;

        public SystemFloorViewModel(string displayName, HomeDrawingViewModel parentVM)
            : base(displayName, parentVM)
        {
        }

        public override bool SelectVe(VEInVDProperties ve, bool add = false)
        {
            // Clears any selection and reports false, so nothing on this floor stays selected.
            UnselectAllVe();
            return false;
        }

        public override bool IsDropAllowed()
        {
            return false;
        }

        public void AddGateway(VEInVDProperties veinvd)
        {
            Point p = GetPoint(veinvd);
            AddVectorElementAtPosition(veinvd, p);
        }

        public override bool IsSystem
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Static, so all instances share it; per protocol, Item1 is the row and Item2 the column
        /// last handed out.
        /// </summary>
        static Dictionary<VEProtocol, Tuple<int, int>> GWsPerProtocolDict = new Dictionary<VEProtocol, Tuple<int, int>>();

        public void Refresh()
        {
            IEnumerable<VEInVDProperties> gateways = GetMyVeInVDPropertiesList();
            // Resetting makes rows and columns restart at 0, and sorting by ObjectId makes the
            // layout repeat the same way each refresh.
            GWsPerProtocolDict = new Dictionary<VEProtocol, Tuple<int, int>>();
            foreach (var veinvd in gateways.OrderBy(a => a.StandardROMObjectProperties.ObjectId))
            {
                Point orig = GetPoint(veinvd);
                // GetPoint gives scaled coordinates, and this turns them back into the units
                // stored in TranslateX/TranslateY.
                Point newP = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale(orig);
                // The offset is taken before the translation is overwritten; description labels
                // move by it, truncated to short.
                double diffX = newP.X - veinvd.TranslateX;
                double diffY = newP.Y - veinvd.TranslateY;
                veinvd.TranslateX = newP.X;
                veinvd.TranslateY = newP.Y;
                veinvd.FixBoundingRect(true);
                foreach (SpecialVEProperties svep in veinvd.AllAttachedSpecialVEProperties)
                {
                    if (svep is VEDescriptionDisplayVEProperties)
                    {
                        svep.StandardROMObjectProperties.PosX += (short)diffX;
                        svep.StandardROMObjectProperties.PosY += (short)diffY;
                    }
                    ParentHomeDrawingViewModel.Events.SuggestInvalidateForMoved(svep);
                }
                ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(veinvd);
                ParentHomeDrawingViewModel.RedrawAllConnectionsFor(veinvd);
            }
        }

        private IEnumerable<VEInVDProperties> GetMyVeInVDPropertiesList()
        {
            // Keeps only elements whose parent object is a Floor and whose ParentId equals this
            // floor's ObjectId.
            IEnumerable<VEInVDProperties> veinvdlist = ParentHomeDrawingViewModel.GetAllVeInVDProperties();
            int id = this.FloorModel.StandardROMObjectProperties.ObjectId;
            List<VEInVDProperties> genericLists = new List<VEInVDProperties>();
            foreach (VEInVDProperties veinvd in veinvdlist)
            {
                int parentid = veinvd.StandardROMObjectProperties.ParentId;
                if (ParentHomeDrawingViewModel.Correlations.IdsToReferences[parentid] is VelviBex.Model.Floor)
                {
                    if (id == parentid)
                    {
                        genericLists.Add(veinvd);
                    }
                }
            }
            return genericLists;
        }

        private Tuple<int, int> UpdateGatewaysDictionary(VEInVDProperties veinvd)
        {
            Tuple<int, int> vals;
            // The first element of a protocol gets (row = number of protocols already seen, column
            // 0), and later ones add 1 to the column. For example, ZWIR, ZWIR, then another
            // protocol give (0,0), (0,1), (1,0).
            if (GWsPerProtocolDict.TryGetValue(veinvd.VE.Protocol, out vals))
            {
                var t = new Tuple<int, int>(vals.Item1, vals.Item2 + 1);
                GWsPerProtocolDict[veinvd.VE.Protocol] = t;
                vals = t;
            }
            else
            {
                vals = new Tuple<int, int>(GWsPerProtocolDict.Count, 0);
                GWsPerProtocolDict.Add(veinvd.VE.Protocol, vals);
            }
            return vals;
        }

        private Point GetPoint(VEInVDProperties v)
        {
            Tuple<int, int> vals = UpdateGatewaysDictionary(v);
            // Row/column (0,1) at scale 1 gives x = 50 + 250 = 300 and y = 50.
            double x = (50 + (vals.Item2 * gwSize)) * ParentHomeDrawingViewModel.DTP.Scale;
            double y = (50 + (vals.Item1 * gwSize)) * ParentHomeDrawingViewModel.DTP.Scale;

            return new Point(x, y);
        }
    }
}
