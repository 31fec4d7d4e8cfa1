<?xml version="1.0" encoding="utf-8"?>
<!-- The UnformattedPlus view: all the markers shown as text that the page edits. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="view:Standard.xslt"/>
	<xsl:variable name="showMarkers" select="true()"/>
</xsl:stylesheet>
