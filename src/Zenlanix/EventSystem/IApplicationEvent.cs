using UnityEngine;

namespace Zenlanix.EventSystem.ApplicationEvents
{
    /// <summary>
    /// The argument shapes EventManager can fire an event with.
    /// </summary>
    public interface IApplicationEvent
    {
        void Invoke();
        void InvokeInt(int value);
        void InvokeString(string value);
        void InvokeDoubleString(string value1, string value2);
        void InvokeDoubleInt(int value1, int value2);
        void InvokeFloat(float value);
        void InvokeFloatFloat(float value1, float value2);
        void TripleFloatEvent(float value1, float value2, float value3);
        void InvokeDouble(double value);
        void InvokeBool(bool value);
        void InvokeDoubleBool(bool value1, bool value2);
        void InvokeBoolString(bool value1, string value2);
        void InvokeObject(object value);
        void InvokeGameObject(GameObject value);
        void InvokeTwoGameObject(GameObject value1, GameObject value2);
    }
}
