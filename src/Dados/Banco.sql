-- The database objects that the program reads and writes, for a real SQL Server.

create table LX_ARREDONDAR_SERVICO_LOG
(
    DATA datetime not null,
    SUCESSO bit not null,
    DETALHE nvarchar(max) not null
)
go

create table LX_ARREDONDAR_LANCAMENTOS
(
    ID int identity primary key,
    DATA_LANCAMENTO datetime not null,
    VALOR decimal(18,2) not null,
    CNPJ char(14) not null,
    ENVIADO bit not null default 0
)
go

create table LX_ARREDONDAR_CHAVE
(
    CHAVE nvarchar(100) not null
)
go

create function dbo.FX_ARREDONDAR_CHAVE_WS()
returns nvarchar(100)
as
begin
    return (select top 1 CHAVE from LX_ARREDONDAR_CHAVE)
end
go

create procedure LX_ARREDONDAR_LANCAMENTOS_PENDENTES
as
    select ID, DATA_LANCAMENTO, VALOR, CNPJ from LX_ARREDONDAR_LANCAMENTOS where ENVIADO = 0
go

create procedure LX_ARREDONDAR_CONFIRMA_ENVIO_WS @id int
as
    update LX_ARREDONDAR_LANCAMENTOS set ENVIADO = 1 where ID = @id
go
