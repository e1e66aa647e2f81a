/*
 * Checks that Leer gives the defaults without a file, bounds and filters a written file, and reads
 * back what Guardar writes.
 */
using DecisionDeskTicker;
using Xunit;
using static Banco;

public class AjustesTests
{
    public AjustesTests() { Limpiar(); }

    [Fact]
    public void Leer_acota_el_alto_descarta_lo_desconocido_y_sin_archivo_da_lo_de_siempre()
    {
        Ajustes a = Ajustes.Leer();
        Assert.Equal("https://markets.example/ticker/?solo=1&marca=1&divisas=1&grupos=indices,eeuu,espana,europa,materias,divisas,cripto", a.Url());
        Assert.Equal(40, a.Alto);
        Assert.True(a.Arriba && a.Reservar);

        // Traced: alto 5 rises to 16; "otro" is dropped and the rest trimmed in file order; the
        // http address is refused, leaving the https default; the "#" line and "sin igual" are
        // skipped.
        Escribir("# cabecera", "alto=5", "posicion=abajo", "reservar=0", "grupos=cripto, otro ,indices", "direccion=http://inseguro.example/", "sin igual");
        a = Ajustes.Leer();
        Assert.Equal(16, a.Alto);
        Assert.False(a.Arriba || a.Reservar);
        Assert.Equal(new[] { "cripto", "indices" }, a.Elegidos);
        Assert.Equal("https://markets.example/ticker/", a.Direccion);

        // 900 falls to the upper bound, 200.
        Escribir("alto=900");
        Assert.Equal(200, Ajustes.Leer().Alto);
    }

    [Fact]
    public void Guardar_escribe_lo_que_Leer_lee()
    {
        Ajustes a = new Ajustes() { Alto = 72, Arriba = false, Monitor = 1, Reservar = false, Marca = false, Divisas = true, Direccion = "https://otra.example/t/" };
        a.Elegidos = new System.Collections.Generic.List<string> { "europa", "cripto" };
        a.Guardar();
        Ajustes b = Ajustes.Leer();
        Assert.Equal(new object[] { 72, false, 1, false }, new object[] { b.Alto, b.Arriba, b.Monitor, b.Reservar });
        // Marca false gives marca=0, and the groups keep the order chosen.
        Assert.Equal("https://otra.example/t/?solo=1&marca=0&divisas=1&grupos=europa,cripto", b.Url());
    }
}
