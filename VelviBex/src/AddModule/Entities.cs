/*
 * Holds small data objects for the add-module flow: an operation outcome, XML-serializable
 * protocol entries with an id and a name, and gateway entries that tie protocol and gateway
 * identifiers to a picker view model.
 */
#region System Imports
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
#endregion

#region Custom Imports
using WELLERO.Model;
using VelviBex.ViewModel;
#endregion

namespace VelviBex.AddModule
{

    public class ExecutionStatus
    {
        public bool Success { set; get; }
        public string ErrorMessage { set; get; }


    }

    [Serializable()]
    public class ProtocolData
    {
        [XmlElement]
        public int id { set; get; }

        [XmlElement]
        public string name { set; get; }

        /// <summary>
        /// Excluded from XML, so only id and name are written out.
        /// </summary>
        [XmlIgnore]
        public List<OneVEInPickerViewModel> list { set; get; }

        /// <summary>
        /// Used by XmlSerializer, which requires a parameterless constructor; it starts with an
        /// empty list.
        /// </summary>
        public ProtocolData()
        {
            list = new List<OneVEInPickerViewModel>();
        }

        /// <summary>
        /// Leaves list null; id is the protocol's numeric value and name is its enum name.
        /// </summary>
        public ProtocolData(VEProtocol vEProtocol)
        {
            id = WELLERO.Helpers.MemCellHelper.GetProtocolValue(vEProtocol);
            name = vEProtocol.ToString();
        }

        [XmlIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gives the name and id together; for example, name "ZWIR" with id 7 gives "ZWIR(7)".
        /// </summary>
        public override string ToString()
        {
            return name + "(" + id + ")";
        }
    }


    public class GatewayData
    {
        public int value = 0;
        public int ProtocolId { set; get; }
        public int GatewayType { set; get; }
        public string ProtocolName { set; get; }
        public string GatewayId { set; get; }

        public OneVEInPickerViewModel ViewModel { set; get; }
    }
}
