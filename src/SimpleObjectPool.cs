using System.Collections.Generic;
using UnityEngine;

public class SimpleObjectPool : MonoBehaviour
{
    [SerializeField]
    private GameObject _pooledObject;
    [SerializeField]
    private int _pooledAmount;

    private List<GameObject> _pooledObjectsList = new List<GameObject>();

    /// <summary>
    /// Prefills the pool with _pooledAmount inactive instances. A value of 0 leaves the pool empty
    /// until the first request.
    /// </summary>
    private void Start()
    {
        _pooledObjectsList = new List<GameObject>(_pooledAmount);
        for (var i = 0; i < _pooledAmount; i++)
        {
            InstantiatePooledObject();
        }
    }

    /// <summary>
    /// Inactive objects count as free and are handed out active. When none is free, the pool
    /// grows by one, and that new object is handed out active too.
    /// </summary>
    public GameObject GetPooledObject()
    {
        foreach (var subObject in _pooledObjectsList)
        {
            if (!subObject.activeSelf)
            {
                subObject.SetActive(true);
                return subObject;
            }
        }
        var newObject = InstantiatePooledObject();
        newObject.SetActive(true);
        return newObject;
    }

    public void ReturnToPool(GameObject obj)
    {
        // Objects not created by this pool are ignored and stay as they are.
        if (_pooledObjectsList.Contains(obj))
        {
            obj.SetActive(false);
            obj.transform.SetParent(transform, false);
        }
    }

    private GameObject InstantiatePooledObject()
    {
        var obj = Instantiate(_pooledObject, transform);
        obj.SetActive(false);
        _pooledObjectsList.Add(obj);
        return obj;
    }
}
