using com.garrarel.snowstorm.template;
using FullSerializer;

namespace com.garrarel.mobs.module.clientenum.template
{
    /// <summary>
    /// A server enum field: the client curve it stands for.
    /// </summary>
    public class ClientEnumFieldTemplate : Template
    {
        [fsProperty("enumFields")]
        public ECurveId enumFields;
    }
}
