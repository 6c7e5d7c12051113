<?xml version="1.0" encoding="utf-8"?>
<!-- Registra el docker de Circular en CorelDRAW: un docker que aloja DockerUI
     (WPF) desde Addons\Circular\Circular.CorelDraw.dll y una entrada en la
     barra de menú que lo abre y lo cierra. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>

  <!-- El resto de la configuración de CorelDRAW queda como está. -->
  <xsl:template match="node()|@*">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="uiConfig/items">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
      <itemData guid="42535a86-8a34-4c96-80e0-e5efef602b4c" type="checkButton"
                check="*Docker('db945219-d29e-4ebc-822f-bf8de9e60279')"
                userCaption="Circular" enable="true"/>
      <itemData guid="91bad5bf-8cf8-4293-b1ba-360bd9a927fb" type="wpfhost"
                hostedType="Addons\Circular\Circular.CorelDraw.dll,Circular.CorelDraw.DockerUI"
                enable="true"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="uiConfig/dockers">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
      <dockerData guid="db945219-d29e-4ebc-822f-bf8de9e60279" userCaption="Circular">
        <container>
          <item dock="fill" guidRef="91bad5bf-8cf8-4293-b1ba-360bd9a927fb"/>
        </container>
      </dockerData>
    </xsl:copy>
  </xsl:template>

  <!-- La barra de menú principal de CorelDRAW. -->
  <xsl:template match="commandBarData[@guid='c2b44f69-6dec-444e-a37e-5dbf7ff43dae']/menu">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
      <item guidRef="42535a86-8a34-4c96-80e0-e5efef602b4c"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
