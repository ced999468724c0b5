/*
 * Declares UnityEvent types that carry input device changes, the last used device, one rebound
 * binding config and a list of reset configs. It also declares a serializable struct that pairs a
 * binding Id with its binding path.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UniRx.Async;

namespace Soldanex.Controller.InputSystem
{
    public class SoldanexInputSystemDeviceChangedEvent : UnityEvent<InputDevice, InputDeviceChange> { }

    public class SoldanexInputSystemLastDeviceChangedEvent : UnityEvent<InputDevice> { }

    public class SoldanexInputSystemRebindedEvent : UnityEvent<IInputSystemConfig> { }

    public class SoldanexInputSystemRebindResetEvent : UnityEvent<List<IInputSystemConfig>> { }

    [System.Serializable]
    public struct InputSystemConfig : IInputSystemConfig<InputSystemConfig>
    {
        /// <summary>
        /// The setter is private, so the Id can only be set through the constructors.
        /// </summary>
        public Guid Id { get; private set; }
        public string BindingPath { get; set; }

        public InputSystemConfig(Guid id, string bindingPath)
        {
            Id = id;
            BindingPath = bindingPath;
        }

        /// <summary>
        /// Copies both values from any other config implementation, which must not be null because
        /// its properties are read directly.
        /// </summary>
        public InputSystemConfig(IInputSystemConfig config)
        {
            Id = config.Id;
            BindingPath = config.BindingPath;
        }

        /// <summary>
        /// The struct holds only a Guid and a string, and neither can be changed in place, so the
        /// copy shares nothing mutable with the original.
        /// </summary>
        public InputSystemConfig DeepCopy()
        {
            return new InputSystemConfig(Id, BindingPath);
        }
    }
}
