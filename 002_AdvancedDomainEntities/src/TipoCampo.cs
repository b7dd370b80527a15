/*
 * Column kinds named in CampoBD attributes; the entity classes here use Int, String, Decimal,
 * DateTime and Boolean.
 */
namespace Advanced.Domain.Entities
{
    public enum TipoCampo
    {
        Int,
        String,
        Decimal,
        DateTime,
        Date,
        Text,
        MediumText,
        LongText,
        Double,
        SmallInt,
        TinyInt,
        BigInt,
        Boolean,
        Longblob
    }
}
