/*
 * Declares a three-valued lock setting whose members take the values 0, 1 and 2.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using DevExpress.Xpo;

namespace GalvaTec
{
    public enum UserLockType
    {
        /// <summary>
        /// None is zero, so default(UserLockType) and unassigned fields of this type are None.
        /// </summary>
        None,
        OnlyEditableUsers,
        AllUsers
    }
}
