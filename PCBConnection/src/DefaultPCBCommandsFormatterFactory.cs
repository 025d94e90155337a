/*
 * Maps a DefaultPCBCommandsFormatters value to one of three command-formatter implementations and
 * hands each one the same byte transport. A null transport is rejected before the type is looked
 * at, so even an unknown type with a null connection fails with ArgumentException.
 */
using System;
using PCBConnection.Exceptions;

namespace PCBConnection
{
    public static class DefaultPCBCommandsFormatterFactory
    {
        /// <summary>
        /// Creates IDefaultPCBCommandsFormatter object of the requested format.
        /// </summary>
        /// <param name="type"> Command Formatter type specifier</param>
        /// <param name="con"></param>
        /// <returns></returns>
        public static IDefaultPCBCommandsFormatter CreateDefaultPCBCommandsFormatter(DefaultPCBCommandsFormatters type, IByteSenderReceiver con)
        {
            if (con == null)
                throw new System.ArgumentException("DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter: con parameter cannot be null");
            // An enum value that matches no case, such as an integer cast to the enum, ends in a
            // ConnectionException rather than in a null result.
            switch (type)
            {
                case DefaultPCBCommandsFormatters.ExtendedAddressing_8BitsCount:
                    return new DefaultPCBCommandsFormatter_Count8_ExtAddr(con);
                case DefaultPCBCommandsFormatters.ExtendedAddressing_16BitsCount:
                    return new DefaultPCBCommandsFormatter_Count16_ExtAddr(con);
                case DefaultPCBCommandsFormatters.WebSockets:
                    return new DefaultPCBCommandsFormatter_WebSockets(con);
                default:
                    throw new ConnectionException("DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter: invalid formatter type passed.");
            }
        }
    }
}
