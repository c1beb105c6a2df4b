/*
 * Keeps one StarBurnX engine for the whole program, built on first read and initialised with the
 * chosen transport. Setting DeviceDriver only drops the current engine. The next StarBurnEngine
 * read then builds and initialises a new engine with the new transport, so the change takes effect
 * at that read.
 */
using System;
using RocketDivision.StarBurnX;

namespace CDBurnerXP.Burning
{
    /// <summary>
    /// Holds the one StarBurnX engine that drives the disc drives.
    /// </summary>
    public static class BurningEngine
    {
        /// <summary>
        /// The engine, created on first use.
        /// </summary>
        private static StarBurnX m_Engine;
        /// <summary>
        /// The transport that the engine uses.
        /// </summary>
        private static STARBURN_TRANSPORT m_DeviceDriver = STARBURN_TRANSPORT.BURN_TRANSPORT_SPTI;

        /// <summary>
        /// Gets or sets the transport that the engine uses. Setting it makes the next use of the engine initialise with it.
        /// </summary>
        public static STARBURN_TRANSPORT DeviceDriver
        {
            get { return m_DeviceDriver; }
            set
            {
                m_DeviceDriver = value;
                // The engine is dropped rather than initialised again. Setting the same transport
                // still forces a new engine on the next read.
                m_Engine = null;
            }
        }

        /// <summary>
        /// Gets the StarBurnX engine, initialised with the current device driver.
        /// </summary>
        public static StarBurnX StarBurnEngine
        {
            get
            {
                if (m_Engine == null)
                {
                    m_Engine = new StarBurnXClass();
                    m_Engine.Initialize(m_DeviceDriver);
                }
                return m_Engine;
            }
        }
    }
}
