/*
 * Connection that also implements IEmulator by passing recordings to its underlying object, which
 * must report ConnectionTypes.Emulation and implement IEmulator; failing either check throws
 * ConnectionException. ConnectionFactory builds it for the emulation type, so
 * BasePCBCommandsFormatter's IEmulator check succeeds for it.
 */
using System.Collections.Generic;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    public class EmulatedConnection : Connection, IEmulator
    {
        //------------------------------------------------------
        internal EmulatedConnection(PCBConnectionBase connObj)
            : base(connObj) {
        }

        //------------------------------------------------------
        public void Record(byte[] expectedSend, IList<EmulatorExpectedReturnBuffer> expectedReturns) {
            IEmulator emu = GetEmulation();
            emu.Record(expectedSend, expectedReturns);
        }//Record

        //------------------------------------------------------
        private IEmulator GetEmulation() {
            // The type check runs first, so a non-emulation transport is rejected with this
            // message before the interface is examined.
            if (GetUnderlyingConnection().GetConnectionType() != ConnectionTypes.Emulation)
                throw new ConnectionException("Connection must of type ConnectionTypes.Emulation to RecordEmulation operation.");

            PCBConnectionBase underlying = GetUnderlyingConnection();
            if (!(underlying is IEmulator))
                throw new ConnectionException("Connection must implement IEmulator to RecordEmulation operation.");

            return underlying as IEmulator;
        }//GetEmulation

    }//EmulatedConnection
}
