/*
 * Two supplier categories, 0 and 1, each labeled through a Description attribute.
 */
using System.ComponentModel;

namespace PCJobs.Model
{
    public enum ProductSupplierEnum
    {
        [Description("示例产品")]
        BRARENEX = 0,

        [Description("非示例产品")]
        Other = 1,
    }

}
