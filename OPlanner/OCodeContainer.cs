/*
 * Generates codes for a collection of coded objects that a subclass supplies through CodeObjects.
 * Each type can have its own starting number, kept in minCodes. GetNextCodeNum starts from the
 * lowest number that type already uses, or from that minimum when none is in use. It then counts
 * up until the object prefix plus the number is free. GetObjectByCode serves exact-code lookups,
 * such as the duplicate check in OBaseObject.Load.
 */
using System;
using System.Collections.Generic;

namespace OPlanner
{
    public abstract class OCodeContainer : OData
    {
        /// <summary>
        /// Per-type minimum code numbers, searched linearly. A type appears at most once, because
        /// SetMinCodeNum replaces an existing entry instead of adding a second.
        /// </summary>
        List<KeyValuePair<Type, int>> minCodes;

        public OCodeContainer()
        {
            minCodes = new List<KeyValuePair<Type, int>>();
            // Controls start numbering at 100 unless a later call changes it.
            SetMinCodeNum(100, typeof(OControl));
        }

        public void SetMinCodeNum(int minCode, Type type)
        {
            for (int i = 0; i < minCodes.Count; i++)
            {
                KeyValuePair<Type, int> k = minCodes[i];
                if (k.Key == type)
                {
                    minCodes[i] = new KeyValuePair<Type, int>(minCodes[i].Key, minCode);
                    return;
                }
            }
            minCodes.Add(new KeyValuePair<Type, int>(type, minCode));
        }

        public int GetMinCodeNum(Type type)
        {
            for (int i = 0; i < minCodes.Count; i++)
            {
                KeyValuePair<Type, int> k = minCodes[i];
                if (k.Key == type)
                {
                    return minCodes[i].Value;
                }
            }
            // A type with no entry starts at 0.
            return 0;
        }

        public int GetNextCodeNum(Type type)
        {
            return GetNextCodeNum(GetMinCodeNum(type), type);
        }

        /// <summary>
        /// Takes the first run of digits that contains a non-zero digit, with its leading zeros:
        /// "C012" gives 12 and "A3B7" gives 3. A code with no such digit, such as "X0", gives -1,
        /// and a run too large for int makes Convert.ToInt32 throw.
        /// </summary>
        public static int GetCodeNum(string code)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("0*[1-9][0-9]*");
            System.Text.RegularExpressions.Match m = r.Match(code);
            if (!m.Success) return -1;
            return Convert.ToInt32(m.Value);
        }

        public abstract List<OBaseObject> CodeObjects
        {
            get;
        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of type are not counted. Returns -1 when no
        /// object of that type has a code with a number in it.
        /// </summary>
        public int GetMinExistingCode(Type type)
        {
            bool found = false;
            int minCode = -1;
            foreach (OBaseObject controlObject in this.CodeObjects)
            {
                if (controlObject.GetType() == type)
                {
                    int codeNum = GetCodeNum(controlObject.ObjectCode);
                    if (codeNum >= 0)
                    {
                        if (!found)
                        {
                            minCode = codeNum;
                            found = true;
                        }
                        else if (codeNum < minCode)
                        {
                            minCode = codeNum;
                        }
                    }
                }
            }
            return minCode;
        }

        /// <summary>
        /// returns the next code number of type, using minCode as a starting point if nothing is found
        /// </summary>
        /// <param name="minCode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetNextCodeNum(int minCode, Type type)
        {
            // Example with prefix P: existing codes P5, P6 and P8 start the search at 5. 5 is
            // taken, then 6 is taken, and 7 is free, so 7 is returned. minCode is used only when
            // no code of this type has a number.
            int nextCode = GetMinExistingCode(type);
            if (nextCode < 0) nextCode = minCode;

            bool unique = false;
            // Each increment restarts the whole scan, since an object checked earlier may hold the
            // new number. Each object is compared using its own prefix.
            while (!unique)
            {
                unique = true;
                foreach (OBaseObject controlObject in this.CodeObjects)
                {
                    if (controlObject.GetType() == type)
                    {
                        if (controlObject.ObjectCode == (controlObject.ObjectCodePrefix) + Convert.ToString(nextCode))
                        {
                            nextCode++;
                            unique = false;
                            break;
                        }
                    }
                }
            }

            return nextCode;
        }

        /// <summary>
        /// Copies only the minimum-code table; OPlannerData's override clones the objects
        /// themselves.
        /// </summary>
        public virtual void PopulateClone(OCodeContainer clone)
        {
            for (int i = 0; i < minCodes.Count; i++)
            {
                clone.SetMinCodeNum(minCodes[i].Value, minCodes[i].Key);
            }

        }

        /// <summary>
        /// Returns the first object whose code equals code exactly (case-sensitive), or null.
        /// </summary>
        public OBaseObject GetObjectByCode(string code)
        {
            foreach (OBaseObject controlObject in this.CodeObjects)
            {
                if (controlObject.ObjectCode == code)
                {
                    return controlObject;
                }
            }

            return null;
        }


    }
}
