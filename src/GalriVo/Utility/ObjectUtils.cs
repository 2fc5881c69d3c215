/*
 * Reflection helpers call public methods and read public fields by name; GameObject helpers
 * destroy components and find objects. CallComponentsFuncAsObservables gathers components
 * according to a level string, calls a named method on each through CallFunc<T>, and keeps the
 * non-null observables returned. FindGameObjectAtPath resolves a slash-separated path one segment
 * at a time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using GalriVo;
using UnityEngine;
using UniRx;

namespace GalriVo.Utility
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Looks up a public method by name on the instance's runtime type and invokes it. It
        /// returns null when no such method exists, when the method returns null or void, or when
        /// Invoke throws. Any exception is swallowed.
        /// </summary>
        public static object CallFunc(object instance, string funcName, object[] funcParams=null)
        {
            Type instanceType = instance.GetType();


            // GetMethod by name alone throws AmbiguousMatchException when the type has overloads
            // of that name.
            MethodInfo method = instanceType.GetMethod(funcName);
            object ret = null;
            if (method != null)
            {

                try
                {
                    ret = method.Invoke(instance, funcParams);

                }catch (Exception)
                {
                    return null;
                }

            }

            return ret;
        }

        /// <summary>
        /// Same as CallFunc, but the method is looked up on T rather than on the runtime type. This
        /// lets callers work from a generic component type.
        /// </summary>
        public static object CallFunc<T>(this object instance, string funcName, object[] funcParams = null)
        {
            Type instanceType = typeof(T);


            MethodInfo method = instanceType.GetMethod(funcName);
            object ret = null;
            if (method != null)
            {
                try
                {
                    ret = method.Invoke(instance, funcParams);
                }
                catch (Exception)
                {
                    return null;

                }

            }

            return ret;
        }

        /// <summary>
        /// Reads a public field by name. C# properties are not found, and a missing field gives
        /// null.
        /// </summary>
        public static object GetProperty(this object instance, string property)
        {
            Type instanceType = instance.GetType();
            
            FieldInfo field = instanceType.GetField(property);
            if (field != null)
            {
                return field.GetValue(instance);
            }
                
            return null;
        }


        /// <summary>
        /// Immediately destroys each component of type T on the object. The cast yields a component
        /// only when T is a Component type.
        /// </summary>
        public static void DestroyComponents<T>(GameObject gameObject)
        {
            T[] components = gameObject.GetComponents<T>();
            foreach (T component in components)
            {
                MonoBehaviour.DestroyImmediate(component as Component);
            }
        }



        /// <summary>
        /// level is matched by substring. 'parent' adds GetComponentsInParent, 'children' adds
        /// GetComponentsInChildren, and 'self' is used only when 'children' is absent. Both the
        /// parent and children lookups include the object itself, so a level such as
        /// 'parent,children' collects its own components twice.
        /// </summary>
        public static List<IObservable<ReturnT>> CallComponentsFuncAsObservables<ComponentT,ReturnT>(this GameObject gameObject, string funcName, object[] funcParams = null, string level="self")
        {

            List<ComponentT> components = new List<ComponentT>();

            if (level.IndexOf("parent") >= 0)
            {
                ComponentT[] thisComponents = gameObject.GetComponentsInParent<ComponentT>();
                components.AddRange(thisComponents);
            }

            if (level.IndexOf("children") >= 0)
            {
                ComponentT[] thisComponents = gameObject.GetComponentsInChildren<ComponentT>();
                components.AddRange(thisComponents);
            }
            else if (level.IndexOf("self") >= 0)
            {
                ComponentT[] thisComponents = gameObject.GetComponents<ComponentT>();
                components.AddRange(thisComponents);
            }

            List<IObservable<ReturnT>> observables = new List<IObservable<ReturnT>>();

            if (components != null && components.Count > 0)
            {

                foreach (ComponentT component in components)
                {
                    // A non-null return value of another type makes this cast throw. Null results
                    // from a missing method, a failure or a null return are skipped.
                    IObservable<ReturnT> fx = (IObservable<ReturnT>)CallFunc<ComponentT>(component, funcName, funcParams);
                    
                    if(fx != null)
                    {
                        observables.Add(fx);
                    }

                }
            }

            return observables;
        }


        /// <summary>
        /// Example: 'Canvas/Panel/Button' finds Canvas with GameObject.Find, then Panel as a child
        /// of Canvas, then Button as a child of Panel, all by name. The method returns null as soon
        /// as any segment is missing.
        /// </summary>
        public static GameObject FindGameObjectAtPath(string path)
        {
            //find game object by path if any
            GameObject finedGameObject = null;
            string[] nodes = path.Split('/');
            for (int i = 0; i < nodes.Length; ++i)
            {
                GameObject tmp = null;
                if (i == 0)
                {
                    //the first one
                    tmp = GameObject.Find(nodes[i]);
                }
                else
                {
                    //find from the current object
                    Transform transform = finedGameObject.transform.Find(nodes[i]);
                    if (transform != null)
                    {
                        tmp = transform.gameObject;

                    }else
                    {
                        tmp = null;
                    }
                }

                if (tmp == null) return null;
                else finedGameObject = tmp;

            }

            return finedGameObject;

        }


    }
}
