using System;
using UnityEngine;
using Zenlanix.EventSystem.ApplicationEvents;

/// <summary>
/// The base of every application event: one delegate per argument shape, each raised by the Invoke
/// form of that shape. With no subscriber attached, an Invoke does nothing.
/// </summary>
public class BaseEvent : IApplicationEvent
{
    public Action simpleEvent;
    public Action<int> intEvent;
    public Action<string> stringEvent;
    public Action<string, string> doubleStringEvent;
    public Action<int, int> doubleIntEvent;
    public Action<float> floatEvent;
    public Action<float, float> floatFloatEvent;
    public Action<float, float, float> tripleFloatEvent;
    public Action<double> doubleEvent;
    public Action<bool> boolEvent;
    public Action<bool, bool> doubleBoolEvent;
    public Action<bool, string> boolStringEvent;
    public Action<object> objectEvent;
    public Action<GameObject> gameObjectEvent;
    public Action<GameObject, GameObject> twoGameObjectEvent;

    public void Invoke() => simpleEvent?.Invoke();

    public void InvokeInt(int value) => intEvent?.Invoke(value);

    public void InvokeString(string value) => stringEvent?.Invoke(value);

    public void InvokeDoubleString(string value1, string value2) => doubleStringEvent?.Invoke(value1, value2);

    public void InvokeDoubleInt(int value1, int value2) => doubleIntEvent?.Invoke(value1, value2);

    public void InvokeFloat(float value) => floatEvent?.Invoke(value);

    public void InvokeFloatFloat(float value1, float value2) => floatFloatEvent?.Invoke(value1, value2);

    public void TripleFloatEvent(float value1, float value2, float value3) => tripleFloatEvent?.Invoke(value1, value2, value3);

    public void InvokeDouble(double value) => doubleEvent?.Invoke(value);

    public virtual void InvokeBool(bool value) => boolEvent?.Invoke(value);

    public void InvokeDoubleBool(bool value1, bool value2) => doubleBoolEvent?.Invoke(value1, value2);

    public void InvokeBoolString(bool value1, string value2) => boolStringEvent?.Invoke(value1, value2);

    public virtual void InvokeObject(object value) => objectEvent?.Invoke(value);

    public void InvokeGameObject(GameObject value) => gameObjectEvent?.Invoke(value);

    public void InvokeTwoGameObject(GameObject value1, GameObject value2) => twoGameObjectEvent?.Invoke(value1, value2);
}
