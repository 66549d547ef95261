namespace Solnotec.PSES.Common
{

    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Solnotec.Core.Communication.Interfaces;
    using Solnotec.PSES.Common.Entities;

    #endregion


    /// <summary>
    /// Device Manager for PSES, maintains a list of connected devices (Both controllers and CAGT clients).
    /// </summary>
    public static class DeviceManager
    {
        #region Readonly & Static Fields

        /// <summary>
        /// The s_ devices
        /// </summary>
        private static readonly List<DeviceEntity> s_Devices = new List<DeviceEntity>();

        /// <summary>
        /// The s_ lock
        /// </summary>
        private static readonly object s_Lock = new object();

        #endregion

        #region Public

        /// <summary>
        /// Adds the specified device information.
        /// </summary>
        /// <param name="deviceInformation">The device information.</param>
        /// <exception cref="ArgumentNullException"><paramref name="deviceInformation"/> is <c>null</c></exception>
        public static void Add(DeviceEntity deviceInformation)
        {
            if (deviceInformation == null)
            {
                throw new ArgumentNullException("deviceInformation");
            }

            // Every member takes s_Lock before touching s_Devices, because List<T> is not safe for
            // concurrent use.
            lock (s_Lock)
            {
                // Devices are matched by DeviceId, ordinal and case-insensitive, so "ABC" and
                // "abc" are the same device. SubscriptionInformation must be set on the new entity
                // and on every stored one, or this throws NullReferenceException.
                DeviceEntity device = 
                    s_Devices.FirstOrDefault(s => string.Equals(s.SubscriptionInformation.DeviceId, deviceInformation.SubscriptionInformation.DeviceId, StringComparison.OrdinalIgnoreCase));

                if (device == null)
                {
                    s_Devices.Add(deviceInformation);
                }
                else
                {
                    // An existing entry is updated in place rather than replaced, so references
                    // already handed out stay current. SubscriptionInformation is kept from the
                    // first registration.
                    device.Client = deviceInformation.Client;

                    // Assigns the dictionary reference, so both entities then share one Data
                    // dictionary.
                    device.Data = deviceInformation.Data;

                    device.GridColumns = deviceInformation.GridColumns;

                    device.GridId = deviceInformation.GridId;

                    device.GridRows = deviceInformation.GridRows;

                    device.HeartbeatLastSeen = deviceInformation.HeartbeatLastSeen;

                    device.LastScreenLayoutMessage = deviceInformation.LastScreenLayoutMessage;

                    device.LastSeen = deviceInformation.LastSeen;

                    device.Listener = deviceInformation.Listener;

                    device.ProcessEngine = deviceInformation.ProcessEngine;

                    device.Skin = deviceInformation.Skin;
                }
            }
        }

        /// <summary>
        /// Removes the specified device information.
        /// </summary>
        /// <param name="deviceInformation">The device information.</param>
        /// <exception cref="ArgumentNullException"><paramref name="deviceInformation"/> is <c>null</c></exception>
        public static void Remove(DeviceEntity deviceInformation)
        {
            if (deviceInformation == null)
            {
                throw new ArgumentNullException("deviceInformation");
            }

            lock (s_Lock)
            {
                // DeviceEntity does not override Equals, so this removes by reference. An entity
                // with the same DeviceId but a different instance is not removed, and nothing
                // happens if it is absent.
                s_Devices.Remove(deviceInformation);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public static void Clear()
        {
            lock (s_Lock)
            {
                s_Devices.Clear();
            }
        }

        /// <summary>
        /// Finds the specified device entity.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns>A <see cref="DeviceEntity"/>that matches the device id, or <c>null</c> if not found.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="deviceId"/> is <c>null</c></exception>
        public static DeviceEntity Find(string deviceId)
        {
            // Empty and whitespace ids are rejected too, still with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                throw new ArgumentNullException("deviceId");
            }

            DeviceEntity device = null;

            lock (s_Lock)
            {
                // Uses the same matching rule as Add. The returned entity is the stored instance,
                // so changes to it are visible to all callers.
                device = s_Devices.FirstOrDefault(s => string.Equals(s.SubscriptionInformation.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase));
            }

            return device;
        }

        /// <summary>
        /// Finds the specified client.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <returns>A <see cref="DeviceEntity"/>that matches the client, or <c>null</c> if not found.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="client"/> is <c>null</c></exception>
        public static DeviceEntity Find(ITcpClientWrapper client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            DeviceEntity device = null;

            lock (s_Lock)
            {
                // Interfaces cannot overload ==, so this compares wrapper instances by reference.
                device = s_Devices.FirstOrDefault(s => s.Client == client);
            }

            return device;
        }

        /// <summary>
        /// Filters the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>A <see cref="IEnumerable{DeviceEntity}"/>that matches the filter, or an empty list</returns>
        /// <exception cref="ArgumentNullException"><paramref name="filter"/> is <c>null</c></exception>
        public static IEnumerable<DeviceEntity> Filter(Func<DeviceEntity, bool> filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Results are copied into a new list inside the lock, so callers can enumerate without
            // holding it. The entities themselves are still shared.
            List<DeviceEntity> devices = new List<DeviceEntity>();

            lock (s_Lock)
            {
                // The filter runs while the lock is held, so a slow predicate blocks every other
                // DeviceManager call.
                devices.AddRange(s_Devices.Where(s => filter(s)));
            }

            return devices;
        }

        #endregion
    }
}
