/*
 * Collects the numbered SQL scripts embedded in the "Data" assembly. It reads the count resource
 * "SQL.licensing-count", then loads resources "SQL.licensing-0001.sql" through that count, keyed
 * as "licensing-0001" and so on.
 */
using System;
using System.Collections.Generic;
using System.Security;
using CommonStore;
using Data;

namespace ZANG_Licensing
{
    public class LicensingSQLScripts : LicenseEmbeddedDatastore, ISQLScripts
    {
        public Dictionary<string, string> SortedScripts
        {
            get
            {
                string folder = "licensing";
                Dictionary<string, string> scripts = new Dictionary<string, string>();

                {
                    int? max = Get(ASSEMBLY, String.Format("SQL.{0}-count", folder), NullInt);
                    // A missing or zero count yields an empty dictionary. For example, a count of
                    // 3 gives keys licensing-0001, licensing-0002 and licensing-0003.
                    if ((max ?? 0) > 0)
                    {
                        for (int i = 1; i <= max; i++)
                        {
                            // D4 zero-pads to four digits, so 7 becomes "0007". Numbers above 9999
                            // would grow to five digits.
                            string number = i.ToString("D4");
                            string key = String.Format("{0}-{1}", folder, number);
                            string resource = String.Format("SQL.{0}-{1}.sql", folder, number);
                            string script = Get(ASSEMBLY, resource, default(string))?.Trim();
                            // A missing resource still gets an entry with an empty script, so
                            // every number from 1 to the count is present.
                            if (null == script)
                            {
                                scripts.Add(key, "");
                            }
                            else
                            {
                                scripts.Add(key, script);
                            }
                        }
                    }
                }

                return scripts;
            }
        }
    }
}
